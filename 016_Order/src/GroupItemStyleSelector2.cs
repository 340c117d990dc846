/*
 * Picks the header style for each group of a grouped ItemsControl from the resources of a shared
 * UserControl4 instance, with the choice based on how many groupings are active. GetParent
 * separately reads a group's parent group through reflection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Reflection;

namespace Order
{
    public class GroupItemStyleSelector2 : StyleSelector
    {

        #region GroupHeaderStyle2

        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style groupItemStyle;
            var group = item as CollectionViewGroup;
            var itemsControl = ControlExtensions.GetParentObject(container) as ItemsControl;
            // Creates the shared UserControl4 on first use, so its group list and style resources
            // are available.
            if(UserControl4.self == null)
                UserControl4.self = new UserControl4();
            // 二级分组
            if (UserControl4.self.group_list.Count > 1)
            {
                // 一级分组
                if (!group.IsBottomLevel)
                {
                    // With two or more groupings, outer groups (not bottom level) get the
                    // first-level header and innermost groups get the second-level header.
                    groupItemStyle = UserControl4.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
                }
                // 二级分组
                else
                {
                    groupItemStyle = UserControl4.self.FindResource("GroupHeaderStyleSecondLevel") as Style;
                }
            }
            // 一级分组
            else
            {
                // With one grouping or none, every group uses the first-level header.
                groupItemStyle = UserControl4.self.FindResource("GroupHeaderStyleFirstLevel") as Style;
            }
            return groupItemStyle;
        }

        #endregion // GroupHeaderStyle2

        #region GetParent
        /// <summary>
        /// group 的父结合属性基础组Parent属性 
        /// </summary>
        public CollectionViewGroup GetParent(CollectionViewGroup group)
        {
            CollectionViewGroup parentGroup = null;
            try
            {
                // Searches both public and non-public instance properties for Parent; if the
                // lookup or the cast fails, the catch returns null.
                parentGroup = (CollectionViewGroup)(group.GetType().
                    GetProperty("Parent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(group, null));
            }
            catch (Exception)
            {
                return null;
            }
            return parentGroup;
        }
        #endregion // GetParent
    }

}
