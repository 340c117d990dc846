/*
 * Builds a user control for filing an error report. At construction it stores the app id and
 * message it is given and wires the focus and click handlers. It also tints four labels white for
 * one system name, hides the attachment rows and, for TW versions, hides the report-list button.
 * When the control loads, it fills the app combo box with a placeholder followed by one item per
 * app from whichever app list the current manager layout uses, preselects the app matching the
 * given id and copies the given message into the description. A picked file is kept in
 * attach_file_path only if it is at most 3 MB.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using I4Framework;
using Func = I4Framework.Func;

namespace APPManager
{
    /// <summary>
    /// ErrorReport.xaml 的互動邏輯
    /// </summary>
    public partial class ErrorReport : UserControl
    {
        /// <summary>
        /// Full path of the chosen attachment. It is reset to empty at the start of each pick and
        /// set only after the file passes the size check, so an empty value means no usable
        /// attachment.
        /// </summary>
        public string attach_file_path = "";
        /// <summary>
        /// App id to preselect on load, compared against each listed app's appId.
        /// </summary>
        string m_appid = "";
        /// <summary>
        /// Initial description text, copied into the text box on load only when it is not empty.
        /// </summary>
        string m_msg = "";

        public ErrorReport(string appid = "", string msg = "")
        {
            InitializeComponent();
            this.m_appid = appid;
            this.m_msg = msg;
            btn_file.Click += new System.Windows.RoutedEventHandler(btn_file_Click);
            text_description.GotFocus += new System.Windows.RoutedEventHandler(text_description_GotFocus);
            text_description.LostFocus += new System.Windows.RoutedEventHandler(text_description_LostFocus);

            this.Loaded += new RoutedEventHandler(ErrorReport_Loaded);

            // The four labels are drawn in white only when the stored TCSystemName begins with
            // "TORTEZO"; otherwise they keep their existing foreground.
            if (Func.GetAppGlobalPermanentData("TCSystemName", "", false).StartsWith("TORTEZO"))
            {
                text_1.Foreground = Brushes.White;
                text_2.Foreground = Brushes.White;
                text_3.Foreground = Brushes.White;
                text_4.Foreground = Brushes.White;
            }

            stackPanel_file_title.Visibility = Visibility.Collapsed;
            stackPanel_file.Visibility = Visibility.Collapsed;
            // The report-list button is hidden when either the version type is TW or Common.IsTW
            // is set.
            if (Common.version_type == Common.VersionType.TW || Common.IsTW)
            {
                btn_reportList.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the watermark again only when the description is empty or whitespace-only, so
        /// typed text is never covered.
        /// </summary>
        private void text_description_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.text_description.Text == null || this.text_description.Text.Trim().Length == 0)
            {
                text_watermark.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the watermark as soon as the box gains focus, whether or not it already holds
        /// text.
        /// </summary>
        private void text_description_GotFocus(object sender, RoutedEventArgs e)
        {
            text_watermark.Visibility = Visibility.Collapsed;
        }

        private void ErrorReport_Loaded(object sender, RoutedEventArgs e)
        {
            // The placeholder goes in first at index 0, so index 0 means no app chosen and every
            // app item sits one position later than in its source list.
            ComboBoxItem cb_item_ChooseApp = new ComboBoxItem();
            cb_item_ChooseApp.Content = Func.GetResource("APPM.k718", "Choose APP...").ToString();
            combobox_app.Items.Add(cb_item_ChooseApp);

            // Stays -1 when nothing matches. On a match it takes Items.Count before the add, which
            // is the index the new item lands at: with the placeholder and two apps already added,
            // a matching third app gets index 3.
            int selectIndex = -1;
            //AppListItem
            if (MainContent.NewAppManager == "1")
            {
                foreach (AppListItemBig item in MainContent.list_appListItemBig)
                {
                    ComboBoxItem cb_item = new ComboBoxItem();
                    // Tag packs id, name and a trailing 1 into one comma-separated string, for
                    // example "A01,Quote,1".
                    cb_item.Tag = item.appId + "," + item.appName + ",1";

                    if (m_appid == item.appId)
                    {
                        selectIndex = this.combobox_app.Items.Count;
                    }
                    cb_item.Content = item.appName;
                    this.combobox_app.Items.Add(cb_item);
                }
            }
            else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                {
                    ComboBoxItem cb_item = new ComboBoxItem();
                    cb_item.Tag = item.appId + "," + item.appName + ",1";

                    if (m_appid == item.appId)
                    {
                        selectIndex = this.combobox_app.Items.Count;
                    }
                    cb_item.Content = item.appName;
                    this.combobox_app.Items.Add(cb_item);
                }
            }
            else
            {
                // In the fallback, items come from the children of the app list panel, and
                // children that are not AppListItem are skipped.
                foreach (var item in AppList.self.stackPanel1.Children)
                {
                    var appListItem = item as AppListItem;

                    if (appListItem != null)
                    {
                        ComboBoxItem cb_item = new ComboBoxItem();
                        cb_item.Tag = appListItem.appId + "," + appListItem.appName + ",1";

                        if (m_appid == appListItem.appId)
                        {
                            selectIndex = this.combobox_app.Items.Count;
                        }
                        cb_item.Content = appListItem.appName;
                        this.combobox_app.Items.Add(cb_item);
                    }
                }
            }

            // MCTrader builds append a fixed MultiCharts entry after all apps. It is never
            // preselected, because selectIndex is only set in the loops above.
            if (Common.version_type == Common.VersionType.MCTrader)
            {
                ComboBoxItem cb_item_mc = new ComboBoxItem();
                cb_item_mc.Tag = "MultiCharts,MultiCharts,1";
                cb_item_mc.Content = "MultiCharts";
                combobox_app.Items.Add(cb_item_mc);
            }

            // With no matching id the placeholder at index 0 is selected; the Count check always
            // passes here since the placeholder was added first.
            if (selectIndex < 0)
            {
                if (combobox_app.Items.Count > 0)
                    this.combobox_app.SelectedIndex = 0;
            }
            else
            {
                this.combobox_app.SelectedIndex = selectIndex;
            }

            if (m_msg != "")
            {
                this.text_description.Text = m_msg;
            }
        }

        private void btn_file_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first means a cancelled dialog or an oversized file both leave
            // attach_file_path empty.
            attach_file_path = "";
            string path = SelectFile();
            if (path == null)
            {
                this.text_file.Text = "";
                this.text_file.ToolTip = null;
                return;
            }
            System.IO.FileInfo Fileinfo = new System.IO.FileInfo(path);
            this.text_file.Text = Fileinfo.Name;

            // The limit is 3 × 1024 × 1024 = 3,145,728 bytes. A file of exactly that size is
            // accepted, one byte more is rejected, and the warning text then replaces the file
            // name.
            if (Fileinfo.Length > 1024 * 3 * 1024)
            {
                attach_file_path = "";
                this.text_file.Text = Func.GetResource("APPM.k709", "( The file must be less than 3 MB )").ToString();
                this.text_file.ToolTip = null;
                return;
            }
            attach_file_path = path;
            // The full path goes into a tooltip because the text box shows only the file name.
            System.Windows.Controls.ToolTip tt = new System.Windows.Controls.ToolTip();
            tt.Content = path;
            this.text_file.ToolTip = tt;

        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is closed without OK; any exception
        /// yields an empty string instead.
        /// </summary>
        private string SelectFile()
        {
            try
            {
                System.Windows.Forms.OpenFileDialog fileDlg = new System.Windows.Forms.OpenFileDialog();
                // The starting folder is the configured ErrorReportFileDefaultPath appended to the
                // app root path; if that folder does not exist, the desktop is used.
                string DefaultPath =
                    Func.GetAppGlobalPermanentData("ErrorReportFileDefaultPath", "", false);
                string pathGetDefaultPath = Prop.AppRootPath + DefaultPath;
                if (System.IO.Directory.Exists(pathGetDefaultPath))
                    fileDlg.InitialDirectory = pathGetDefaultPath;
                else
                    fileDlg.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);

                fileDlg.Filter = "All files (*.*)|*.*";
                fileDlg.Title = Func.GetResource("APPM.k708", "Choose file...").ToString();

                return fileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ? fileDlg.FileName : null;
            }
            catch (Exception)
            {

            }
            return "";
        }

        /// <summary>
        /// Uses one list window stored on MainContent and creates it only on first use. Setting
        /// Topmost to true and then false around Show and Activate brings the window to the front
        /// without pinning it. It then runs Query with an empty argument and closes the window
        /// hosting this control; any exception is swallowed, which leaves the current window open.
        /// </summary>
        private void btn_reportList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainContent.errorReportListWin == null)
                {
                    MainContent.errorReportListWin = new ErrorReportListWindow();
                }
                MainContent.errorReportListWin.Topmost = true;
                MainContent.errorReportListWin.Show();
                MainContent.errorReportListWin.Activate();
                MainContent.errorReportListWin.Topmost = false;
                MainContent.errorReportListWin.Query("");
                Window.GetWindow(this).Close();
                return;
            }
            catch (Exception)
            {
            }
        }
    }
}
