using System.IO;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>The AppManager's commands to the apps on the AppManager_Command topic (lParam).</summary>
    public static class EnumDfine
    {
        public enum AppManager_Command
        {
            /// <summary>A system update waits: the apps show their update icon (as lParam 6 does).</summary>
            AppManager_Show_APPM_Icon = 6,
        }
    }

    /// <summary>The member's actions on apps (start, remote delete), written to the system log.</summary>
    public class LogMemberAction
    {
        public void LogAction(string memberId, string appId, string version, string regions, string action)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "[LogMemberAction] member=" + memberId + " app=" + appId + " ver=" + version + " regions=" + regions + " action=" + action);
        }
    }

    /// <summary>The mouse hook (EnableMouseHook) removed before the process is ended: no part sets one, so there is none to remove.</summary>
    public static class MouseHook
    {
        public static void UnSetMouseHook() { }
    }

    /// <summary>A quote server's light in the status bar (its name, address and limits in data).</summary>
    public class QuoteStatusLight : UserControl
    {
        public class QuoteStatusData
        {
            public string ServerName, ServerAddress;
            public int PingPongTime, DnLimit, UpLimit;
        }

        public readonly QuoteStatusData data = new QuoteStatusData();

        public QuoteStatusLight(string serverName, string serverAddress)
        {
            data.ServerName = serverName;
            data.ServerAddress = serverAddress;
            Content = new TextBlock { Text = serverName, Margin = new Thickness(4, 0, 4, 0) };
            ToolTip = serverAddress;
        }
    }

    /// <summary>
    /// A text beside the program (or under Files) in the culture's file &lt;name&gt;_&lt;culture&gt;.txt,
    /// shown read-only; empty when there is none.
    /// </summary>
    public class TextFileWindow : Window
    {
        public TextFileWindow(string name, string titleKey, string title)
        {
            string path = FindFile(name);
            Title = Func.GetResource(titleKey, title).ToString();
            Width = 600;
            Height = 500;
            Content = new TextBox
            {
                Text = path != null ? File.ReadAllText(path) : "",
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
        }

        /// <summary>The culture's file of the text (beside the program, else under Files); null when there is none.</summary>
        public static string FindFile(string name)
        {
            string file = name + "_" + Prop.AppCulture + ".txt";
            if (File.Exists(Prop.AppRootPath + file)) return Prop.AppRootPath + file;
            return File.Exists(Prop.AppRootPath + "Files\\" + file) ? Prop.AppRootPath + "Files\\" + file : null;
        }
    }

    /// <summary>The privacy terms (PrivacyTerms_&lt;culture&gt;.txt): type 0 after logout, 1 from the help page.</summary>
    public class PrivacyTermsWindow : TextFileWindow
    {
        public PrivacyTermsWindow(int type) : base("PrivacyTerms", "PrivacyTermsWindow.Title", "Privacy Terms")
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
