/*
 * Chooses the header style for each group in a grouped list by depth: groups that contain
 * subgroups get the first-level style, and innermost groups get the second-level style. Both
 * styles are looked up in the resources of a shared UserControl4_1 instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Order
{
    public class GroupItemStyleSelector3 : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style headerStyle = null;

            System.Windows.Data.CollectionViewGroup group = item as System.Windows.Data.CollectionViewGroup;
            DependencyObject parent = ControlExtensions.GetParentObject(container);

            // Creates the shared UserControl4_1 on first use, so its resources can be found even
            // if that control has never been shown.
            if (UserControl4_1.self == null) UserControl4_1.self = new UserControl4_1();

            // IsBottomLevel is true only for groups that hold items rather than subgroups.
            if (!group.IsBottomLevel)
            {
                headerStyle = UserControl4_1.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
            }
            else
            {
                headerStyle = UserControl4_1.self.FindResource("GroupHeaderStyleSecondLevel") as Style;
            }
            return headerStyle;
        }

        public System.Windows.Data.CollectionViewGroup GetParent(System.Windows.Data.CollectionViewGroup group)
        {
            System.Windows.Data.CollectionViewGroup parentGroup = null;

            try
            {
                // Reads the Parent property through reflection, including non-public members; any
                // failure returns null instead of throwing.
                parentGroup = (System.Windows.Data.CollectionViewGroup)group.GetType().GetProperty("Parent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(group, null);
            }
            catch (Exception ex)
            {
                return null;
            }

            return parentGroup;
        }

    }
}
