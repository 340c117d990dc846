using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// The AppManager's message window. The window type picks its message (resource
    /// "APPM.DialogWindow.k&lt;type&gt;", where text1 and text2 fill [TEXT1] and [TEXT2]); text1
    /// and text2 also show as given. OK answers true, No/Cancel false. Every dialog is listed in
    /// list_all_dialogWindow, so the AppManager can close the open ones (logout, account removed).
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>Types without a message of their own: PreLoad is the "connecting" window, with no buttons.</summary>
        public enum WINDOW_MODE { PreLoad = -1 }

        public static readonly List<Window> list_all_dialogWindow = new List<Window>();

        public int m_type;
        // How many times the same alert has come while this dialog was open.
        public int count;
        public string broker_acc = "";
        public bool m_cancel_move_file = false;
        public readonly DialogData dialogData = new DialogData();
        // The app an update question is about (ExecuteApp runs it after the answer).
        public string appId = "", appName = "", appCate = "", ExeFileName = "", timeStamp = "";

        public DialogWindow(int windowType, bool showDontShowText = false, string text1 = "", string text2 = "", bool setOwner = false)
        {
            InitializeComponent();
            m_type = windowType;
            DataContext = dialogData;
            dialogData.PropertyChanged += (s, e) => progress.Visibility = dialogData.ProgressTotal > 0 ? Visibility.Visible : Visibility.Collapsed;
            this.text1.Text = text1;
            this.text2.Text = text2;
            string message = Func.GetResource("APPM.DialogWindow.k" + windowType, "")?.ToString() ?? "";
            text3.Text = message.Replace("[TEXT1]", text1).Replace("[TEXT2]", text2);
            checkBox_dontShow.Visibility = showDontShowText ? Visibility.Visible : Visibility.Collapsed;
            if (windowType == (int)WINDOW_MODE.PreLoad) grid_buttons.Visibility = Visibility.Collapsed;
            Window main = Application.Current?.MainWindow;
            if (setOwner && main != null && main != this && main.IsLoaded && main.IsVisible) Owner = main;
            list_all_dialogWindow.Add(this);
            Closed += (s, e) => list_all_dialogWindow.Remove(this);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e) => Answer(true);

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            m_cancel_move_file = true;
            Answer(false);
        }

        /// <summary>A dialog shown with ShowDialog returns the answer; one shown with Show closes.</summary>
        private void Answer(bool result)
        {
            try { DialogResult = result; }
            catch (System.InvalidOperationException) { Close(); }
        }

        /// <summary>The progress a dialog shows (a file move's count).</summary>
        public class DialogData : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            private double total, value;
            public double ProgressTotal { get { return total; } set { total = value; Changed("ProgressTotal"); } }
            public double ProgressValue { get { return value; } set { this.value = value; Changed("ProgressValue"); } }
            private void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
