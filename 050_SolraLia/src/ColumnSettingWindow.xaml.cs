
/*
 * Lets the user pick which quote columns are shown on the call and put sides, and set related
 * display options for the parent TQuote. reset() reads the parent's dataGrid_Call and dataGrid_Put
 * into four index-aligned lists, skipping column indexes listed in an app property. ReloadColumns
 * turns those lists into ColumnData rows for myDataGrid. Checkbox, radio and font-size handlers
 * update shared settings on globalUserControl, save some of them as app properties, and send named
 * delegate messages so the quote grids redraw. Closing is cancelled and the window is hidden, so
 * one instance is reused, and each time it is shown again its lists and controls are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using I4Framework;

namespace RenteTo
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindow : System.Windows.Window
    {
        /// <summary>
        /// Row models bound to myDataGrid; ReloadColumns clears and refills it, so the grid follows
        /// without being rebound.
        /// </summary>
        public ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        public UserControl1 globalUserControl;
        private TQuote parent;

        /// <summary>
        /// Header text of each kept call column; entry i here lines up with entry i of
        /// list_column_path, list_column1 and list_column2.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        public List<string> list_column_path = new List<string>(); 
        /// <summary>
        /// Visibility of the call column at the matching index of list_column_order.
        /// </summary>
        public List<bool> list_column1 = new List<bool>(); //Sequence == parent.dataGrid_Call
        /// <summary>
        /// Visibility of the put column whose header text equals the call header at the same index.
        /// </summary>
        public List<bool> list_column2 = new List<bool>(); //Sequence == parent.dataGrid_Call

        public ColumnSettingWindow(TQuote p, UserControl1 input)
        {
            // ItemsSource is set to colDatas before any rows exist; rows are added later when the
            // window becomes visible.
            InitializeComponent();
            globalUserControl = input;
            parent = p;
            // As an owned window it stays above the parent's window and closes along with it.
            this.Owner = Window.GetWindow(p);
            // Application.Current.MainWindow must already exist, or reading its Icon throws.
            this.Icon = Application.Current.MainWindow.Icon;
            myDataGrid.ItemsSource = colDatas;

            checkbox_sync.Click += checkbox_sync_Click;
            checkbox_symmetry.Click += checkbox_symmetry_Click;
            checkbox_hidebar.Click += checkbox_hidebar_Click;
            checkbox_changecolor.Click += checkbox_changecolor_Click;
            radio_sort1.Click += radio_sort_Click;
            radio_sort2.Click += radio_sort_Click;
            int_fontsize.ValueChanged += int_fontsize_ValueChanged;


            // Setting IsChecked or Value in code does not raise Click, but it does raise
            // ValueChanged, so only the font-size handler fires during the refresh in
            // IsVisibleChanged.
            this.Loaded += ColumnSettingWindow_Loaded;
            this.IsVisibleChanged += ColumnSettingWindow_IsVisibleChanged;
            this.Closing += ColumnSettingWindow_Closing;

            // Fills the lists at construction; nothing is shown in the grid until ReloadColumns
            // runs.
            reset();


        }

        /// <summary>
        /// Rebuilds the four column lists from the parent's two grids; it has no catch, so errors
        /// reach the caller, which logs them in IsVisibleChanged.
        /// </summary>
        private void reset()
        {
            // The _OB key is read when isOBOPTIONS is set; the default "-1" matches no column
            // index, since indexes start at 0, so nothing is excluded.
            string get_excludecolumn = globalUserControl.isOBOPTIONS ? I4Framework.Func.GetAppCommonProperty("ExcludeColumn_OB", "-1").ToString() :
                     I4Framework.Func.GetAppCommonProperty("ExcludeColumn", "-1").ToString();

            List<int> ExcludeColumnInt = new List<int>();
            string[] ExcludeColumns = get_excludecolumn.Split(',');
            for (var i = 0; i < ExcludeColumns.Length; i++)
            {
                // int.Parse throws on any entry that is not an integer, including an empty one
                // from a stray comma, and the throw leaves the lists unfilled.
                ExcludeColumnInt.Add(int.Parse(ExcludeColumns[i]));
            }


            myDataGrid.Columns[0].Header = I4Framework.Func.GetResource("OptionTQuote.k0112", "净仓").ToString();
            myDataGrid.Columns[1].Header = I4Framework.Func.GetResource("OptionTQuote.k0113", "净仓").ToString();

            // Without a parent the lists keep their old contents.
            if (parent != null)
            {
                // Lists are cleared before the scan, so a repeated reset does not append
                // duplicates.
                this.list_column_path.Clear();
                this.list_column_order.Clear();
                this.list_column1.Clear();
                this.list_column2.Clear();


                // Every column of dataGrid_Call must be a DataGridTextColumn, or the cast in this
                // foreach throws.
                foreach (DataGridTextColumn e1 in parent.dataGrid_Call.Columns)
                {

                    // Index is the column's position in dataGrid_Call, the same numbering the
                    // excluded list uses; for example, "0,3" skips the first and fourth call
                    // columns.
                    int Index = parent.dataGrid_Call.Columns.IndexOf(e1);
                    if (!ExcludeColumnInt.Contains(Index))
                    {
                        this.list_column_order.Add(e1.Header.ToString());
                        // The column's Binding must be a Binding with a Path; its path string is
                        // kept so ColumnData can refer to the bound property.
                        string path = ((e1.Binding as Binding).Path as PropertyPath).Path as string;
                        this.list_column_path.Add(path);

                        if (e1.Visibility == Visibility.Visible)
                            this.list_column1.Add(true);
                        else
                            this.list_column1.Add(false);

                        // The put side is matched by header text, not by position; the first put
                        // column with the same header decides. The lists stay aligned only if each
                        // kept call header has such a match.
                        foreach (DataGridTextColumn e2 in parent.dataGrid_Put.Columns)
                        {
                            if (e2.Header.ToString() == e1.Header.ToString())
                            {
                                if (e2.Visibility == Visibility.Visible)
                                {
                                    this.list_column2.Add(true);
                                    break;
                                }
                                else
                                {
                                    this.list_column2.Add(false);
                                    break;
                                }
                            }
                        }



                    }
                }
            }
        }

        /// <summary>
        /// Maps the checkbox to "1" or "0" on mCommon.UpdateChangeColor and saves it under the key
        /// for the current options mode.
        /// </summary>
        private void checkbox_changecolor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkbox_changecolor.IsChecked == true)
                {
                    globalUserControl.mCommon.UpdateChangeColor = "1";
                }
                else
                {
                    globalUserControl.mCommon.UpdateChangeColor = "0";
                }

                if (globalUserControl.isOBOPTIONS)
                {
                    I4Framework.Func.SetAppCommonProperty("TQuoteUpdateChangeColor_OB", globalUserControl.mCommon.UpdateChangeColor, false, null);
                }
                else
                {
                    I4Framework.Func.SetAppCommonProperty("TQuoteUpdateChangeColor", globalUserControl.mCommon.UpdateChangeColor, false, null);
                }
            }

            catch (Exception error)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }

        /// <summary>
        /// Checked means the bar values are hidden: it stores "0", clears the bars, and saves the
        /// value. Unchecked stores "1" and sends BarValuePropertyName to redraw the bars.
        /// </summary>
        private void checkbox_hidebar_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (checkbox_hidebar.IsChecked == true)
                {
                    globalUserControl.mCommon.BarValueShowHide = "0";
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.INVOKE_DELEGATE_METHOD, this, "OptionTrader_ClearBarValue");
                }
                else
                {
                    globalUserControl.mCommon.BarValueShowHide = "1";
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.INVOKE_DELEGATE_METHOD, globalUserControl.mCommon.BarValuePropertyName, "OptionTrader_ChangeBarValue");
                }

                if (globalUserControl.isOBOPTIONS)
                {
                    I4Framework.Func.SetAppCommonProperty("TQuoteBarValueShowHide_OB", globalUserControl.mCommon.BarValueShowHide, false, null);
                }
                else
                {
                    I4Framework.Func.SetAppCommonProperty("TQuoteBarValueShowHide", globalUserControl.mCommon.BarValueShowHide, false, null);
                }

            }

            catch (Exception error)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }

        private void checkbox_symmetry_Click(object sender, RoutedEventArgs e)
        {
            // The message name carries globalUserControl's hash code, so it names the show/hide
            // delegate tied to this control rather than a shared one.
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.INVOKE_DELEGATE_METHOD, null, "OptionTrader_ChangeColumnShowHide" + globalUserControl.GetHashCode());

        }

        /// <summary>
        /// Runs on both show and hide; the work happens only when the window becomes visible.
        /// </summary>
        private void ColumnSettingWindow_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    // Re-reads the parent grids each time the window is shown, so the rows reflect
                    // column changes made elsewhere.
                    reset();
                    if (firstLoad)
                    {
                        // Rows are rebuilt before the option controls are set from the stored
                        // settings.
                        ReloadColumns();
                        int_fontsize.Value = globalUserControl.TQuoteControl.fontsize;
                        checkbox_sync.IsChecked = parent.ColumnSync == "1";
                        checkbox_symmetry.IsChecked = parent.ColumnSymmetry == "1";
                        // Inverted mapping: BarValueShowHide "1" means bars are shown, so the hide
                        // box is unchecked.
                        checkbox_hidebar.IsChecked = globalUserControl.mCommon.BarValueShowHide == "1" ? false : true;
                        checkbox_changecolor.IsChecked = globalUserControl.mCommon.UpdateChangeColor == "1" ? true : false;

                        // Symmetry depends on sync; this matches the unchecked branch of
                        // checkbox_sync_Click, which clears and disables it.
                        if(checkbox_sync.IsChecked == false)
                        {
                            checkbox_symmetry.IsChecked = false;
                            checkbox_symmetry.IsEnabled = false;
                        }


                        // The sort type defaults to "1"; a stored value other than "1" or "2"
                        // leaves both radio buttons as they were.
                        string out_field_sort =
                            globalUserControl.isOBOPTIONS ? I4Framework.Func.GetAppCommonProperty("StrikePriceSortType_OB", "1").ToString() :
                            I4Framework.Func.GetAppCommonProperty("StrikePriceSortType", "1").ToString();


                        if (out_field_sort == "1")
                        {
                            radio_sort1.IsChecked = true;

                        }
                        else if (out_field_sort == "2")
                        {
                            radio_sort2.IsChecked = true;
                        }
                    }
                }

            }

            catch (Exception error)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }

        /// <summary>
        /// Cancelling the close and hiding keeps this instance and its handlers alive;
        /// btn_close_Click and btn_reset_Click both end up here through Close.
        /// </summary>
        private void ColumnSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }
        /// <summary>
        /// Gates the control refresh in IsVisibleChanged.
        /// </summary>
        private bool firstLoad = true;

        private void int_fontsize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            // The new size is not passed along; the message carries null.
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.INVOKE_DELEGATE_METHOD, null, "OptionTrader_ChangeFontSize");
        }

        /// <summary>
        /// Shared by both radio buttons; the checked one decides whether "1" or "2" is sent as the
        /// strike-price sort type.
        /// </summary>
        private void radio_sort_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radio_sort1.IsChecked == true)
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.INVOKE_DELEGATE_METHOD, "1", "OptionTrader_ChangeStrikePriceSort");
                }
                else if (radio_sort2.IsChecked == true)
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.INVOKE_DELEGATE_METHOD, "2", "OptionTrader_ChangeStrikePriceSort");
                }
            }

            catch (Exception error)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }

        private void checkbox_sync_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (checkbox_sync.IsChecked == true)
                {
                    checkbox_symmetry.IsEnabled = true;
                    // Makes each row's Call and Put agree, favouring shown: Call true, Put false
                    // sets Put; Call false, Put true sets Call; both false stays hidden on both
                    // sides.
                    foreach (ColumnData n in colDatas)
                    {
                        if (n.Call)
                        {
                            n.Put = true;
                        }
                        else if (n.Put)
                        {
                            n.Call = true;
                        }

                    }

                    globalUserControl.TQuoteControl.ColumnSync = "1";
                }
                else
                {
                    checkbox_symmetry.IsChecked = false;
                    checkbox_symmetry.IsEnabled = false;
                    // Turning sync off leaves the rows' current Call and Put values as they are.
                    globalUserControl.TQuoteControl.ColumnSync = "0";
                }

                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.INVOKE_DELEGATE_METHOD, null, "OptionTrader_ChangeColumnShowHide" + globalUserControl.GetHashCode());
            }

            catch (Exception error)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, error.Message + Environment.NewLine + error.StackTrace);
            }

        }

        #region Column setting for Call and Put

        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds one row per list index; all four lists must be at least as long as
        /// list_column_order, or the indexing throws and the rows stop there.
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                colDatas.Clear();

                for (int i = 0; i < this.list_column_order.Count; i++)
                {
                    String name = list_column_order[i];
                    bool ischecked = list_column1[i];
                    bool isChecked2 = list_column2[i];
                    string path = list_column_path[i];


                    // Columns whose header text contains "null" get no row, so colDatas can be
                    // shorter than the lists.
                    if(!name.Contains("null"))
                        colDatas.Add(new ColumnData(name, ischecked, isChecked2, path, globalUserControl));
                }
            }
            catch (Exception error)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// Keeps at least one call column shown, and mirrors the change to the put side when sync
        /// is on. It relies on the clicked row's Call already holding the new value.
        /// </summary>
        private void CheckBoxCall_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                bool flag = false;
                foreach (ColumnData m in colDatas)
                {
                    if (m.Call)
                    {
                        flag = true;
                        break;
                    }
                }
                // If the click cleared the last shown call column, the box is checked again and no
                // message is sent.
                if (!flag)
                {
                    cb.IsChecked = true;
                    return;

                }
              

                if (checkbox_sync.IsChecked == true)
                {
                    CheckBox cb_tag = sender as CheckBox;

                    // The checkbox's Tag must hold the row's Name; the first row with that Name
                    // gets the same value on its Put.
                    string tagName = cb_tag.Tag.ToString();

                    foreach (ColumnData n in colDatas)
                    {
                        if (n.Name == tagName)
                        {
                            n.Put = (bool)cb_tag.IsChecked;
                            break;
                        }
                    }
                }

                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.INVOKE_DELEGATE_METHOD, null, "OptionTrader_ChangeColumnShowHide" + globalUserControl.GetHashCode());
            }
            catch (Exception error)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, error.Message + Environment.NewLine + error.StackTrace);
            }

        }
        /// <summary>
        /// Same as CheckBoxCall_Click with the sides swapped: keeps one put column shown, and
        /// copies the change to Call when sync is on.
        /// </summary>
        private void CheckBoxPut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                bool flag = false;
                foreach (ColumnData m in colDatas)
                {
                    if (m.Put)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    cb.IsChecked = true;
                    return;

                }

                

                if (checkbox_sync.IsChecked == true)
                {
                    CheckBox cb_tag = sender as CheckBox;

                    string tagName = cb_tag.Tag.ToString();

                    foreach (ColumnData n in colDatas)
                    {
                        if (n.Name == tagName)
                        {
                            n.Call = (bool)cb_tag.IsChecked;
                            break;
                        }
                    }
                }

                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.INVOKE_DELEGATE_METHOD, null, "OptionTrader_ChangeColumnShowHide" + globalUserControl.GetHashCode());
            }
            catch (Exception error)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }

        /// <summary>
        /// Hooks the close button and title bar from the window template; a part missing from the
        /// template is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btn = this.GetTemplateChild("PART_Close") as Button;
                if (btn != null)
                {
                    btn.Click += this.btn_close_Click;
                }

                Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr != null)
                {
                    bdr.MouseLeftButtonDown += this.bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        #region Window control

        private void bdr_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which holds inside this handler.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Restores defaults: aligns each row's Call and Put as in sync mode, turns sync on, asks
        /// for the default layout, hides and clears bar values, saves that, then hides the window
        /// through Close.
        /// </summary>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                checkbox_symmetry.IsEnabled = true;
                foreach (ColumnData n in colDatas)
                {
                    if (n.Call)
                    {
                        n.Put = true;
                    }
                    else if (n.Put)
                    {
                        n.Call = true;
                    }

                }
                globalUserControl.TQuoteControl.ColumnSync = "1";

                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.INVOKE_DELEGATE_METHOD, null, "OptionTrader_ResetToDefault");

                globalUserControl.mCommon.BarValueShowHide = "0";
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.INVOKE_DELEGATE_METHOD, this, "OptionTrader_ClearBarValue");

                if (globalUserControl.isOBOPTIONS)
                {
                    I4Framework.Func.SetAppCommonProperty("TQuoteBarValueShowHide_OB", globalUserControl.mCommon.BarValueShowHide, false, null);
                }
                else
                {
                    I4Framework.Func.SetAppCommonProperty("TQuoteBarValueShowHide", globalUserControl.mCommon.BarValueShowHide, false, null);
                }
                this.Close();
            }

            catch (Exception error)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, error.Message + Environment.NewLine + error.StackTrace);
            }

        }
        #endregion
        #endregion
    }
}
