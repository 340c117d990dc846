using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// The helpers the settings pages, trade-account windows and error report call: the trade
    /// clients' item objects, input rules, password masking, product names, log packing and mail.
    /// </summary>
    public static partial class Common
    {
        public static TCTradeAccountAPILib.TradeAlertItem Get_TCTradeAccountAPILib_TradeAlertItem() => new TCTradeAccountAPILib.TradeAlertItem();
        public static TCTradeAccountAPILib.AccountItem Get_TCTradeAccountAPILib_AccountItem() => new TCTradeAccountAPILib.AccountItem();
        public static TCTradeAccountAPILib.InvestorItem Get_TCTradeAccountAPILib_InvestorItem() => new TCTradeAccountAPILib.InvestorItem();
        public static TCTradeAccountAPILib.GroupAccountItem Get_TCTradeAccountAPILib_GroupAccountItem() => new TCTradeAccountAPILib.GroupAccountItem();
        public static TCTradeAccountAPILib.BrokerItem Get_TCTradeAccountAPILib_BrokerItem() => new TCTradeAccountAPILib.BrokerItem();
        public static TCTradeAdvAPILib.OrderSecurityItem Get_TCTradeAdvAPILib_OrderSecurityItem() => new TCTradeAdvAPILib.OrderSecurityItem();
        public static TCTradeAdvAPILib.MCGORTMonitorSettingItem Get_TCTradeAdvAPILib_MCGORTMonitorSettingItem() => new TCTradeAdvAPILib.MCGORTMonitorSettingItem();

        /// <summary>
        /// Type 1, a trade account: letters, digits and "-_.@" only. Type 2, a PIN: digits only.
        /// Empty text never passes.
        /// </summary>
        public static bool CheckAccountFormat(int type, string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            if (type == 2)
                return text.All(c => c >= '0' && c <= '9');
            return text.All(c => c < 128 && (char.IsLetterOrDigit(c) || "-_.@".IndexOf(c) >= 0));
        }

        /// <summary>
        /// A weak password (true): fewer than 8 characters, or not both letters and digits, or one
        /// character repeated.
        /// </summary>
        public static bool CheckPwdRule2(int type, char[] pwd)
        {
            if (pwd == null || pwd.Length < 8)
                return true;
            if (!pwd.Any(char.IsLetter) || !pwd.Any(char.IsDigit))
                return true;
            return pwd.All(c => c == pwd[0]);
        }

        // A password box holds its characters shifted into the private-use range, so the typed
        // text is not kept as it is; a character already shifted stays as it is.
        private const char maskBase = '\uE000';

        public static char EncryptChar(char c) => c < maskBase ? (char)(c + maskBase) : c;

        public static char DecryptChar(char c) => c >= maskBase && c < '\uF900' ? (char)(c - maskBase) : c;

        private static string ProductNameFile => Prop.AppRootPath + "ProductName.ini";

        /// <summary>Keeps a product's display name (dict_product_name) and saves the names; an empty key only saves.</summary>
        public static void SaveProductName(string key, string name)
        {
            if (!string.IsNullOrEmpty(key))
                dict_product_name[key] = name;
            foreach (var pair in dict_product_name.ToList())
                TCoreAPI.Util.WriteString("ProductName", pair.Key, pair.Value, ProductNameFile, "utf-8");
        }

        /// <summary>Reads the saved product display names into dict_product_name.</summary>
        public static void ReadProductKeyName()
        {
            string[] pairs = ReadKeyValuePairs("ProductName", ProductNameFile);
            if (pairs == null)
                return;
            foreach (string pair in pairs)
            {
                int i = pair.IndexOf('=');
                if (i > 0)
                    dict_product_name[pair.Substring(0, i)] = pair.Substring(i + 1);
            }
        }

        /// <summary>Opens the member's change-password page (ChangePwdUrl).</summary>
        public static void ChangePwd()
        {
            MainContent.self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("ChangePwdUrl", ""), true, false);
        }

        /// <summary>
        /// Packs the log files of the Logs folder into Logs_&lt;time&gt;.zip in targetDir (Logs\Upload
        /// when empty) and returns the pack's path ("" when it failed).
        /// </summary>
        public static string PackLog(string targetDir, bool openFolder)
        {
            try
            {
                string logDir = Prop.AppGlobalRootPath + "Logs";
                if (string.IsNullOrEmpty(targetDir))
                    targetDir = logDir + "\\Upload";
                Directory.CreateDirectory(targetDir);
                string zip = Path.Combine(targetDir, "Logs_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip");
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    foreach (string file in Directory.GetFiles(logDir))
                        archive.CreateEntryFromFile(file, Path.GetFileName(file));
                }
                if (openFolder)
                    System.Diagnostics.Process.Start("explorer.exe", targetDir);
                return zip;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, "Common", "[PackLog] " + ex.Message);
                return "";
            }
        }

        /// <summary>Packs the folder's contents into targetDir\name.zip.</summary>
        public static void PackFiles(string sourceDir, string targetDir, string name, bool includeBaseDirectory)
        {
            string zip = Path.Combine(targetDir, name + ".zip");
            if (File.Exists(zip))
                File.Delete(zip);
            ZipFile.CreateFromDirectory(sourceDir, zip, CompressionLevel.Optimal, includeBaseDirectory);
        }

        /// <summary>Mails the report with its files, through the SMTP host of the sender's address.</summary>
        public static void Mail_Send(string from, string[] to, string subject, string body, bool isHtml, string[] files)
        {
            using (MailMessage mail = new MailMessage { From = new MailAddress(from), Subject = subject, Body = body, IsBodyHtml = isHtml })
            using (SmtpClient client = new SmtpClient(from.Substring(from.IndexOf('@') + 1)))
            {
                foreach (string address in to)
                    mail.To.Add(address);
                foreach (string file in files.Where(File.Exists))
                    mail.Attachments.Add(new Attachment(file));
                client.Send(mail);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO { public uint cbSize; public IntPtr hwnd; public uint dwFlags; public uint uCount; public uint dwTimeout; }

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>Flashes the window's taskbar button until it comes to the front.</summary>
        public static void FlashWindow(Window window)
        {
            if (window == null)
                return;
            FLASHWINFO info = new FLASHWINFO { hwnd = new WindowInteropHelper(window).Handle, dwFlags = 3 | 12, uCount = uint.MaxValue };
            info.cbSize = (uint)Marshal.SizeOf(info);
            FlashWindowEx(ref info);
        }
    }
}
