/*
 * Lists help-desk issues fetched through the quote client and shows each issue's conversation,
 * where the user can add comments. Query sends a "srch" or "get" request with QuoteAPI.QueryCloud
 * and keeps the returned query id. Replies arrive in QuoteAPI_OnUserConfigUpdate, possibly off the
 * UI thread. A reply either rebuilds the whole list from an array or updates or inserts one
 * ErrorReportData from an object. Pushed "issue" replies are also republished through memberAPI
 * and flash the window. SetService must run before any reply is seen, and closing the window only
 * hides it, so the static rows survive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CefSharp;
using CefSharp.Wpf;
using System.Windows.Interop;
using I4Framework;
using Newtonsoft.Json;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Imaging;
using TCoreAPI;
using System.ComponentModel;

namespace APPManager
{
    /// <summary>
    /// ErrorReportListWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ErrorReportListWindow : Window
    {
        /// <summary>
        /// Static, so every window instance binds to the same rows. The reply handler adds, inserts
        /// and clears rows through Dispatcher.BeginInvoke.
        /// </summary>
        public static ObservableCollection<ErrorReportData> datas = new ObservableCollection<ErrorReportData>();
        /// <summary>
        /// Id of the row selected in the grid, set by myDataGrid_SelectionChanged. btn_send_Click
        /// sends nothing while it is empty.
        /// </summary>
        private string m_id = "";
        /// <summary>
        /// Name returned by the latest QueryCloud call. The reply handler accepts replies under
        /// this name, so each new query replaces the one it listens for.
        /// </summary>
        private static string query_id = "";
        public ErrorReportListWindow()
        {
            InitializeComponent();

            Common.SetRenderModeSoftwareOnly(this);

            // The grid shows the shared static collection, so rows added by any reply appear
            // without rebinding.
            myDataGrid.ItemsSource = datas;

            // Borrows the main window's icon. If there is no main window or its icon is null,
            // AppLogo.ico is loaded from the app's dictionaries path.
            if (Prop.MainWindow != null)
            {
                this.Icon = Prop.MainWindow.Icon;
            }
            if (this.Icon == null)
            {
                this.Icon = BitmapFrame.Create(new Uri(Prop.AppDictionariesAPath + @"Images\AppLogo.ico", UriKind.RelativeOrAbsolute));
            }


            // Called here to hook the template's close button and title bar. If the template is
            // not applied yet, both parts come back null and nothing is hooked; WPF calls the
            // override again once the template is applied.
            OnApplyTemplate();


            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
        }

        /// <summary>Joins the list to the quote client's user-config replies (its query answers and the pushed issues).</summary>
        public void SetService()
        {
            // Removing before adding keeps exactly one subscription, however many times SetService
            // is called.
            MainContent.QuoteAPI.OnUserConfigUpdate -= QuoteAPI_OnUserConfigUpdate;
            MainContent.QuoteAPI.OnUserConfigUpdate += QuoteAPI_OnUserConfigUpdate;
        }

        /// <summary>
        /// An empty id reloads the whole list with "srch". A non-empty id fetches that one issue
        /// with "get". Once a query is sent, the loading overlay stays up and the buttons stay
        /// disabled until a reply reaches QuoteAPI_OnUserConfigUpdate.
        /// </summary>
        public void Query(string id="")
        {
            border_loading.Visibility = Visibility.Visible;
            this.grid_buttons.IsEnabled = false;
            // Clears any half-typed comment, because the reply that follows may redraw or replace
            // the selected conversation.
            textBox_msg.Text = "";

            // Without a connected client nothing is sent, so the else branch takes the overlay
            // down and re-enables the buttons at once.
            if (MainContent.QuoteAPI != null && MainContent.quoteAPI_connected)
            {
                if (string.IsNullOrEmpty(id))
                {
                    // A full reload empties the rows and the conversation panel before sending, so
                    // the old items are gone even if no reply arrives.
                    datas.Clear();
                    stackPanel.Children.Clear();

                    JObject jo = new JObject();
                    jo["c"] = "helpdesk";
                    jo["s"] = "srch";
                    string qu = jo.ToString(Newtonsoft.Json.Formatting.None, null);
                    // The returned name is what QuoteAPI_OnUserConfigUpdate compares incoming
                    // query names against.
                    query_id = MainContent.QuoteAPI.QueryCloud(qu);
                    Logger.Debug(this, "[Query] QueryCloud query_id=" + query_id);
                }
                else
                {
                    //修正查過才有問題，延遲查
                    Thread th = new Thread(new ThreadStart(delegate ()
                    {
                        // This runs on a separate thread, so the 2-second wait does not block the
                        // UI. query_id changes only after the wait, so until then a reply to the
                        // previous query is still accepted.
                        Thread.Sleep(2000);
                        JObject jo = new JObject();
                        jo["c"] = "helpdesk";
                        jo["s"] = "get";
                        jo["id"] = id;
                        query_id = MainContent.QuoteAPI.QueryCloud(jo.ToString(Newtonsoft.Json.Formatting.None, null));
                        Logger.Debug(this, "[Query] QueryCloud query_id=" + query_id + " id=" + id);
                    }));
                    th.Start();
                }                
            }
            else
            {
                border_loading.Visibility = Visibility.Hidden;
                this.grid_buttons.IsEnabled = true;
            }
        }

        
        /// <summary>
        /// Handles every user-config reply from the quote client. It takes only replies named after
        /// the current query, or the pushed names "issue" and "issue.srch". An object under "data"
        /// updates or adds one row, and an array under "data" replaces the list. Any exception is
        /// caught and ends the handling of that reply.
        /// </summary>
        private void QuoteAPI_OnUserConfigUpdate(string strQueryName, string strData)
        {
            try
            {
                // An empty reply is dropped before the name check, so it does not clear the
                // loading state.
                if (string.IsNullOrEmpty(strData))
                {
                    return;
                }
                Logger.Debug(this, "[QuoteAPI_OnUserConfigUpdate] strQueryName=" + strQueryName + " strData=" + strData);
                // Any accepted reply ends the loading state, whether it was requested or pushed.
                if (strQueryName == query_id || strQueryName == "issue" || strQueryName == "issue.srch")
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        border_loading.Visibility = Visibility.Hidden;
                        this.grid_buttons.IsEnabled = true;
                    }));

                    // A pushed issue is republished on the "App_Issue" topic as the raw JSON text.
                    if (strQueryName == "issue")
                    {
                        object param = "";
                        MainContent.memberAPI.TopicPublish("App_Issue", 0, strData, ref param);
                    }
                    // Times stay text ("2020-10-01T02:35:58.912Z"), as the rows split them.
                    var json = JsonConvert.DeserializeObject(strData, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                    if (json != null)
                    {
                        // The top level is cast to an object; the kind of its "data" member
                        // decides which path runs.
                        JObject j = (JObject)json;
                        JObject jd = j["data"] as JObject;
                        // An object under "data" is a single issue, as sent by a "get" reply or a
                        // push.
                        if (jd != null)
                        {
                            string id = "";
                            string c_time = "";
                            string title = "";
                            string desc = "";
                            string comments = "";
                            // A missing field stays an empty string rather than null.
                            if (jd["_id"] != null)
                            {
                                id = jd["_id"].ToString();
                            }
                            if (jd["created_at"] != null)
                            {
                                c_time = jd["created_at"].ToString();
                            }
                            if (jd["title"] != null)
                            {
                                title = jd["title"].ToString();
                            }
                            if (jd["desc"] != null)
                            {
                                desc = jd["desc"].ToString();
                            }
                            if (jd["comments"] != null)
                            {
                                comments = jd["comments"].ToString();
                            }


                            // Rows are matched by ID. The first match gets its conversation
                            // rebuilt through SetDescription, and the loop stops there.
                            bool match = false;
                            foreach (ErrorReportData ed in datas)
                            {
                                if (ed.ID == id)
                                {
                                    match = true;
                                    ed.SetDescription(desc, comments);
                                    if (strQueryName == "issue")
                                    {
                                        ed.NewMessage = true;
                                    }

                                    // The open conversation is redrawn and scrolled to its newest
                                    // message only when the updated issue is the selected row.
                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                                    {
                                        if (myDataGrid.SelectedItem != null)
                                        {
                                            ErrorReportData ed2 = myDataGrid.SelectedItem as ErrorReportData;
                                            if (ed2.ID == id)
                                            {
                                                ShowDescription(ed2);
                                                scrollViewer_desc.ScrollToBottom();
                                            }
                                        }
                                    }));
                                    break;
                                }
                            }

                            // An unknown id becomes a new row at the top and is scrolled into
                            // view. Unlike the array path, this path does not require a non-empty
                            // id, time or title.
                            if (!match)
                            {
                                ErrorReportData data = new ErrorReportData(id, c_time, title, desc, comments);
                                if (strQueryName == "issue")
                                {
                                    data.NewMessage = true;
                                }

                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                                {
                                    datas.Insert(0, data);
                                    myDataGrid.ScrollIntoView(data);                                    
                                }));
                            }

                            // Only pushed issues flash the window. Replies the user asked for do
                            // not.
                            if (strQueryName == "issue")
                            {
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                                {
                                    Common.FlashWindow(Window.GetWindow(this));
                                }));
                            }

                        }
                        else
                        {
                            //all
                            JArray ja = j["data"] as JArray;
                            // An array under "data" is a full listing that replaces every row.
                            if (ja != null)
                            {
                                // The clear is queued before the adds below. Dispatcher operations
                                // at the same priority run in order, so the list is emptied first
                                // and then refilled in array order.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                                {
                                    datas.Clear();
                                    stackPanel.Children.Clear();
                                    textBox_msg.Text = "";
                                }));
                                foreach (JObject item in ja)
                                {
                                    string id = "";
                                    string c_time = "";
                                    string title = "";
                                    string desc = "";
                                    string comments = "";
                                    if (item["_id"]!=null)
                                    {
                                        id = item["_id"].ToString();
                                    }
                                    if (item["created_at"] != null)
                                    {
                                        c_time = item["created_at"].ToString();
                                    }
                                    if (item["title"] != null)
                                    {
                                        title = item["title"].ToString();
                                    }
                                    if (item["desc"] != null)
                                    {
                                        desc = item["desc"].ToString();
                                    }
                                    if (item["comments"] != null)
                                    {
                                        comments = item["comments"].ToString();
                                    }

                                    // Entries without an id, a creation time or a title are
                                    // skipped. An empty desc or comments is still accepted.
                                    if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(c_time) && !string.IsNullOrEmpty(title))
                                    {
                                        ErrorReportData data = new ErrorReportData(id, c_time, title, desc, comments);

                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate ()
                                        {
                                            datas.Add(data);
                                        }));
                                    }

                                }
                            }


                        }
                    }


                }
                
            }
            catch (Exception)
            {

            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Hooks the custom template's close button and title bar. Each part is optional and is
        /// skipped when absent.
        /// </summary>
        public override void OnApplyTemplate()
        {
            //因為feb 3.11，加入X按鈕時，按下X會縮小回來。加此段可以修正
            Button btn_close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(btn_close_Click);
            }
            //因為feb 3.11，加入X按鈕時，按左鍵拖曳拉不出視窗。加此段可以修正
            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }
        /// <summary>
        /// The template's X button hides the window instead of closing it and returns focus to the
        /// main window, the same as Window_Closing.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            Application.Current.MainWindow.Activate();
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed. The error is logged
                // instead of being raised.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Cancelling the close keeps this instance reusable: it is only hidden and can be shown
        /// again with its rows intact.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            Application.Current.MainWindow.Activate();

            e.Cancel = true;
        }

        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            // With no id, Query reloads the whole list.
            Query();
        }

        private void btn_send_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent without a connected client and a selected issue.
            if (MainContent.QuoteAPI != null && MainContent.quoteAPI_connected && !string.IsNullOrEmpty(m_id))
            {
                string str = textBox_msg.Text;
                if (!string.IsNullOrEmpty(str))
                {
                    JObject jo = new JObject();
                    jo["s"] = "comment";
                    // The typed text goes through Common.Base64Encrypt before it is placed in the
                    // "desc" field.
                    jo["desc"] = Common.Base64Encrypt(str);

                    string cc = jo.ToString(Newtonsoft.Json.Formatting.None, null);
                    // The comment is sent under the selected issue's id with the value 6. The
                    // issue is then fetched again after the delay in Query, so the new comment
                    // shows up in the conversation.
                    MainContent.QuoteAPI.SetUserConfig(m_id, 6, cc);
                    Logger.Debug(this, "[btn_send_Click] SetUserConfig " + m_id + " 6 " + cc);
                    textBox_msg.Clear();

                    Query(m_id);//查一次..
                }
            }
        }

        /// <summary>
        /// Selecting a row clears its new-message flag, stores its id for sending and redraws its
        /// conversation scrolled to the end. Clearing the selection empties m_id, so Send does
        /// nothing.
        /// </summary>
        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_id = "";
            if (myDataGrid.SelectedItem!=null)
            {
                ErrorReportData ed = myDataGrid.SelectedItem as ErrorReportData;
                ed.NewMessage = false;
                m_id = ed.ID;
                ShowDescription(ed);
                scrollViewer_desc.ScrollToBottom();
            }
        }

        /// <summary>
        /// Rebuilds the conversation panel from the Description tuples. An entry whose time and
        /// third item are both empty is the issue text, shown as plain wrapped text. Other entries
        /// become bubbles: ("2021-03-05 14:07:09", "hi", "") is placed right (type 1), and any
        /// non-empty third item is placed left (type 0).
        /// </summary>
        private void ShowDescription(ErrorReportData data)
        {
            stackPanel.Children.Clear();
            foreach (Tuple<string, string, string> desc in data.Description)
            {
                if (desc.Item1 == "" && desc.Item3 == "") //主問題
                {
                    TextBlock tb = new TextBlock();
                    tb.Text = desc.Item2;
                    tb.TextWrapping = TextWrapping.Wrap;
                    tb.Margin = new Thickness(10);
                    tb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                    stackPanel.Children.Add(tb);
                }
                else
                {
                    if (desc.Item3 == "") //client
                    {                        
                        ErrorReportListMsgItem item = new ErrorReportListMsgItem(1);
                        item.text_msg.Text = desc.Item2;
                        item.text_time.Text = desc.Item1;
                        stackPanel.Children.Add(item);
                    }
                    else
                    {
                        //cloud
                        ErrorReportListMsgItem item = new ErrorReportListMsgItem(0);
                        item.text_msg.Text = desc.Item2;
                        item.text_time.Text = desc.Item1;
                        stackPanel.Children.Add(item);
                    }
                   
                }
            }
        }
    }
        
    /// <summary>
    /// One issue row bound to the grid, raising PropertyChanged from its setters. Description holds
    /// the conversation: first the issue text, then one entry per comment.
    /// </summary>
    public class ErrorReportData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Always empty, and its setter ignores any value.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        private string _ID = "";
        public string ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                Notify("ID");
            }
        }
        private string _Date = "";
        public string Date
        {
            get { return _Date; }
            set
            {
                _Date = value;
                Notify("Date");
            }
        }

        private string _Time = "";
        public string Time
        {
            get { return _Time; }
            set
            {
                _Time = value;
                Notify("Time");
            }
        }

        private string _Title = "";
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                Notify("Title");
            }
        }
        private List<Tuple<string,string,string>> _Description = new List<Tuple<string, string, string>>() ;//<時間,對話內容,是否為客戶>
        public List<Tuple<string, string, string>> Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                Notify("Description");
            }
        }
        /// <summary>
        /// Set when a pushed update reaches this issue, and cleared when the row is selected.
        /// </summary>
        private bool _NewMessage;
        public bool NewMessage
        {
            get { return _NewMessage; }
            set
            {
                _NewMessage = value;
                Notify("NewMessage");
            }
        }
        /// <summary>
        /// Points back to the instance itself, as set in the constructor. Its setter raises no
        /// notification.
        /// </summary>
        private object _dataobj;
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }

        
        //建構元
        public ErrorReportData(string id, string datetime, string title, string description, string comments)
        {
            this._dataobj = this;
            // The backing fields are set directly, so no PropertyChanged is raised while the row
            // is being built.
            this._ID = id;
            this._Title = title;
            SetDescription(description, comments);

            // Splits at 'T' and drops the fractional seconds: "2021-03-05T14:07:09.001Z" gives
            // Date "2021-03-05" and Time "14:07:09". A value without 'T' throws at dt[1]; the
            // catch leaves both fields empty.
            try
            {
                //時間格式.."2020-10-01T02:35:58.912Z"
                string[] dt = datetime.Split('T');
                string d = dt[0];
                string t = dt[1].Split('.')[0];
                this._Date = d;
                this._Time = t;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the conversation in place. The issue text comes first with an empty time and
        /// third item, followed by one tuple per comment element. Because the same list instance is
        /// reused, no PropertyChanged fires, and the view changes only through ShowDescription.
        /// </summary>
        public void SetDescription(string description, string comments)
        {
            _Description.Clear();
            Tuple<string, string, string> desc_tuple = Tuple.Create("", description, ""); //<時間,對話內容,是否為客戶>
            _Description.Add(desc_tuple);

            if (!string.IsNullOrEmpty(comments))
            {
                // Text that parses to something other than a JSON array adds nothing after the
                // issue text. Text that is not valid JSON throws to the caller.
                JArray ja = JsonConvert.DeserializeObject(comments, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) as JArray;

                if (ja != null)
                {
                    // The third tuple item is the comment's "mngr" value, or empty when the field
                    // is absent; ShowDescription uses it to place the bubble.
                    foreach (JObject item in ja)
                    {
                        string cmt = "";
                        string close = "";
                        string timestamp = "";
                        if (item["comment"] != null)
                        {
                            cmt = item["comment"].ToString();
                        }
                        if (item["timestamp"] != null)
                        {
                            timestamp = item["timestamp"].ToString();
                        }
                        if (item["mngr"] != null)
                        {
                            close = item["mngr"].ToString();
                        }

                        //時間格式.."2020-10-01T02:35:58.912Z"
                        string[] dt = timestamp.Split('T');
                        // The timestamp must contain 'T'. Otherwise dt[1] throws, and the
                        // exception leaves SetDescription, through the constructor as well.
                        string d = dt[0];
                        string t = dt[1].Split('.')[0];

                        // For example, "2021-03-05T14:07:09.001Z" becomes the time text
                        // "2021-03-05 14:07:09".
                        Tuple<string, string, string> desc = Tuple.Create(d + " " + t, cmt, close);
                        _Description.Add(desc);
                    }

                }
            }
        }
    }
}
