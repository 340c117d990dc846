/*
 * Serves as the header row for one chart indicator row. It holds InfoItem children, outlines
 * itself on hover, opens a settings popup on left click, and removes its symbol when the close
 * button is clicked. The constructor wires four handlers and reads the border brush from a global
 * setting. TC_Clear detaches those handlers and drops the container and chart references.
 * btn_close_Click calls TC_Clear as its last step, so the header is finished after a close. The
 * popup is static, so every header shares it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValleTix.Components;
using ValleTix.Components.Base;

namespace ValleTix.Container
{
    /// <summary>
    /// InfoItemContainer.xaml 的互動邏輯
    /// </summary>
    public partial class InfoItemContainer : UserControl
    {
        /// <summary>
        /// The parent cast to ValleTixContainer. btn_close_Click returns early when it is null.
        /// </summary>
        ValleTixContainer container;

        public BaseControl m_valletix;
        /// <summary>
        /// Comes from the global ChartBorderColor brush property, with "Black" as the fallback. It
        /// colours both the hover outline and the settings popup border.
        /// </summary>
        private BaseProperty<System.Windows.Media.Brush> m_bordBrush;

        /// <summary>
        /// One instance for the whole application, so opening settings from any header replaces
        /// what another header put there.
        /// </summary>
        private static myPopup m_Popup = new myPopup();
        public bool showCloseButton = true;
       
        public InfoItemContainer(UserControl parent, BaseControl valletix)
        {
            InitializeComponent();
            this.MouseEnter += new MouseEventHandler(ValleTixLabel_MouseEnter);
            this.MouseLeave += new MouseEventHandler(ValleTixLabel_MouseLeave);
            btn_close.Click += new RoutedEventHandler(btn_close_Click);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(Setting_Click);
            container = parent as ValleTixContainer;
            m_valletix = valletix;
            m_bordBrush = m_valletix.GetGlobalProperty(GlobalSettingType.BrushProperty, GlobalSettingKey.ChartBorderColor, "Black") as BaseProperty<System.Windows.Media.Brush>;
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Removes the same four handlers the constructor added; delegates built from the same
        /// method and target compare equal, so the new instances here detach them. The two
        /// references are nulled afterwards.
        /// </summary>
        public void TC_Clear()
        {
            this.MouseEnter -= new MouseEventHandler(ValleTixLabel_MouseEnter);
            this.MouseLeave -= new MouseEventHandler(ValleTixLabel_MouseLeave);
            btn_close.Click -= new RoutedEventHandler(btn_close_Click);
            this.MouseLeftButtonUp -= new MouseButtonEventHandler(Setting_Click);
            container = null;
            m_valletix = null;
        }

        public void setInfoItem(InfoItem item, int itype) 
        {
            // An itype of 1 adds the item, skipping it if it is already a child so it is not added
            // twice. Any other value removes it, and Remove on an absent item does nothing.
            if (itype == 1)
            {
                if (item_panel.Children.IndexOf(item) == -1)
                    item_panel.Children.Add(item);
            }
            else {
                item_panel.Children.Remove(item);
            }
        }
        #region 參數設置
        /// <summary>
        /// Once true, MouseLeave keeps the border colour instead of making it transparent.
        /// </summary>
        bool showSetting = false;

        private void Setting_Click(object sender, MouseButtonEventArgs e)
        {
            // The header's position in techList picks both the settings item and symbols[rowid].
            // So techList and TC_symbolList must be in the same order: for example, the third
            // header gives rowid 2 and symbol index 2.
            int rowid = container.techList.IndexOf(this);
            if (m_valletix != null)
            {
                showSetting = true;
                ParamControl ctrlParam = m_valletix.TC_ShowSettingItem(rowid);
                // A null result means there is nothing to configure, and no popup opens.
                if (ctrlParam == null)
                    return;
                BaseSetting ctrl = new BaseSetting();
                List<string> symbols = container.mainControl.TC_symbolList;
                ctrl.m_valletix = this.m_valletix;
                ctrl.border.BorderBrush = m_bordBrush.Value;
                ctrl.CreateItems(ctrlParam, symbols[rowid]);
                m_Popup.PlacementTarget = (UIElement)container.valletixControl;
                // m_type records the mode the shared popup was last set up for, so Placement is
                // reset only when it changes.
                if (m_Popup.m_type != 1)
                {
                    m_Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
                    m_Popup.m_type = 1;
                }
                m_Popup.changeContent(ctrl);

                m_Popup.IsOpen = true;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (container == null)
                    return;
                // The row is read before the header leaves techList and is used below for
                // TC_SetRowViewLimit.
                int rowidx = Grid.GetRow(container);
                container.techList.RemoveAt(container.techList.IndexOf(this));
                Button btn = sender as Button;
                // The Tag holds the symbol name. Clearing it stops a second click from removing
                // the symbol again.
                if (btn.Tag != null)
                {
                    string name = btn.Tag as string;
                    if (name != null)
                    {
                        container.mainControl.TC_RemoveSymbol(name);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Notify, this, "RemoveSymbol:" + name);
                        container.stackPanel_infoitem.Children.Remove(this);
                    }
                    btn.Tag = null;
                }
                // If symbols remain, the row view limit is refreshed and changed views are
                // redrawn. Otherwise the foundation, background and chart views are all cleared.
                if (container.mainControl.TC_symbolList.Count > 0)
                {
                    container.mainControl.TC_SetRowViewLimit(rowidx, true);
                    if (container.mainControl.TC_changeViews > 0)
                        container.mainControl.TC_DrawChangeViews();
                }
                else
                {
                    container.foundation.TC_ClearView();
                    container.background.TC_ClearView();
                    m_valletix.TC_ClearView();
                }
                // Runs last because it nulls container and m_valletix, which the steps above still
                // use.
                TC_Clear();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Fatal, this, ex.StackTrace);
            }
        }
        #endregion
        #region 事件
        private void ValleTixLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            // The close-button style switches between two resources only while the button is
            // hit-testable.
            if (btn_close.IsHitTestVisible)
                btn_close.Style = I4Framework.Func.GetResource("MelneTec.InfoSettingButton", null) as System.Windows.Style;
            if (!showSetting)
                this.line_border.BorderBrush = System.Windows.Media.Brushes.Transparent;
        }

        private void ValleTixLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            this.line_border.BorderBrush = m_bordBrush.Value;
            if (btn_close.IsHitTestVisible)
                btn_close.Style = I4Framework.Func.GetResource("MelneTec.InfoCloseButton", null) as System.Windows.Style;
        }
        #endregion
    }
}
