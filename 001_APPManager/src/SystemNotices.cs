/*
 * Shows notice cards in a borderless, topmost, transparent window anchored to the bottom-right of
 * the work area, newest card on top. A card removes itself from its panel when closed, or a
 * one-shot timer removes it through the window's Dispatcher. The window hides once its panel is
 * empty. The notice log is a static, lock-guarded list that a log viewer copies when it is built.
 * Both the log viewer and the announcement window build their rows with AnnouncementWindow.Item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>A notice card above the tray: title and text, closed by its button; code, app and version tell which notice it is.</summary>
    public class SystemTrayMessageBox : UserControl
    {
        public string msgCode, appid, ver;

        public SystemTrayMessageBox(string title, string msg, string msgCode, string appid, string ver)
        {
            this.msgCode = msgCode;
            this.appid = appid;
            this.ver = ver;
            Width = 300;
            Button close = new Button { Content = "×", HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
            // Removes the card from whatever Panel holds it; with no Panel parent the click does
            // nothing.
            close.Click += (s, e) => (Parent as Panel)?.Children.Remove(this);
            StackPanel text = new StackPanel { Margin = new Thickness(8) };
            text.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            text.Children.Add(new TextBlock { Text = msg, TextWrapping = TextWrapping.Wrap });
            // Text and button share one grid cell, and the button is added last, so it is drawn
            // over the text's top-right corner.
            Grid grid = new Grid();
            grid.Children.Add(text);
            grid.Children.Add(close);
            Content = new Border { Child = grid, BorderThickness = new Thickness(1), BorderBrush = System.Windows.Media.Brushes.Gray, Background = System.Windows.Media.Brushes.White, Margin = new Thickness(2) };
        }
    }

    /// <summary>The window at the bottom right of the screen holding the notice cards (msg_stackPanel); it hides when none is left.</summary>
    public class MessageBoxContainer : Window
    {
        public readonly StackPanel msg_stackPanel = new StackPanel();

        public MessageBoxContainer()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            AllowsTransparency = true;
            Background = System.Windows.Media.Brushes.Transparent;
            ShowInTaskbar = false;
            Topmost = true;
            ShowActivated = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = msg_stackPanel;
            msg_stackPanel.LayoutUpdated += (s, e) =>
            {
                // LayoutUpdated fires often, so IsVisible stops Hide being called again once the
                // last card is gone, whether the close button or a timer removed it.
                if (msg_stackPanel.Children.Count == 0 && IsVisible) Hide();
            };
            // SizeToContent resizes the window as cards come and go, so it is placed again to keep
            // the bottom-right corner fixed.
            SizeChanged += (s, e) => Place();
        }

        /// <summary>Shows a card on top; it goes by itself after timeout seconds (0: until closed).</summary>
        public void Add(SystemTrayMessageBox box, int timeout)
        {
            // Index 0 puts the newest card on top.
            msg_stackPanel.Children.Insert(0, box);
            Show();
            Place();
            // A timeout of zero or less leaves the card until its close button is used.
            if (timeout <= 0) return;
            Timer timer = null;
            // One shot: a timeout of 5 gives a 5000 ms due time and an infinite period. The
            // callback runs on a pool thread, so the removal is sent through the window's
            // Dispatcher.
            timer = new Timer(state =>
            {
                timer.Dispose();
                Dispatcher.BeginInvoke(new Action(() => msg_stackPanel.Children.Remove(box)));
            }, null, timeout * 1000, Timeout.Infinite);
        }

        private void Place()
        {
            // WorkArea leaves out the taskbar, so the window's right and bottom edges meet the
            // usable screen's corner.
            Rect area = SystemParameters.WorkArea;
            Left = area.Right - ActualWidth;
            Top = area.Bottom - ActualHeight;
            // Publishes the current width into shared state on MainContent.
            MainContent.notify_message_width = ActualWidth;
        }
    }

    /// <summary>The message log: every notice of this run, newest first.</summary>
    public class SystemMessageLogViewer : UserControl
    {
        /// <summary>
        /// Shared by every viewer and written from any thread, hence the locks. Each entry holds
        /// date, time, title, msgCode, msg and url, in Item's parameter order.
        /// </summary>
        private static readonly List<string[]> logs = new List<string[]>();

        public static void AddLog(string date, string time, string title, string msgCode, string msg, string url)
        {
            lock (logs) logs.Insert(0, new[] { date, time, title, msgCode, msg, url });
        }

        public SystemMessageLogViewer()
        {
            StackPanel list = new StackPanel();
            string[][] entries;
            // Takes a snapshot so the lock is not held while rows are built. Logs added later do
            // not appear in a viewer that already exists.
            lock (logs) entries = logs.ToArray();
            foreach (string[] entry in entries) list.Children.Add(AnnouncementWindow.Item(entry[0], entry[1], entry[2], entry[3], entry[4], entry[5]));
            Content = new ScrollViewer { Content = list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }

    /// <summary>The announcements of this login, newest first; cleared at logout.</summary>
    public class AnnouncementWindow : Window
    {
        private readonly StackPanel list = new StackPanel();

        public AnnouncementWindow()
        {
            Title = Func.GetResource("APPM.k811", "Message Log").ToString();
            Width = 410;
            Height = 550;
            // The main window's icon is borrowed only once that window has loaded.
            if (Prop.MainWindow != null && Prop.MainWindow.IsLoaded) Icon = Prop.MainWindow.Icon;
            Content = new ScrollViewer { Content = list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            Closing += (s, e) =>
            {
                // Closing is cancelled unless shutdown is under way, so the same instance and its
                // list survive to be shown again.
                e.Cancel = !MainContent.IsShutingDown;
                Hide();
            };
        }

        /// <summary>
        /// Announcements carry no message code, so an empty one is passed.
        /// </summary>
        public void AddMessage(string date, string time, string title, string msg, string url) => list.Children.Insert(0, Item(date, time, title, "", msg, url));

        public void ClearMessage() => list.Children.Clear();

        internal static SystemMessageLogItem Item(string date, string time, string title, string msgCode, string msg, string url)
        {
            SystemMessageLogItem item = new SystemMessageLogItem { msgCode = msgCode };
            item.txt_date.Text = date;
            item.txt_time.Text = time;
            item.txt_appname.Text = title;
            item.txt_info.Text = msg;
            item.txt_url.Text = url;
            return item;
        }
    }
}
