using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using I4Framework;

namespace TCoreAPI
{
    /// <summary>Texts of the trading core's codes, from the program's resources ("TCoreAPI.&lt;kind&gt;.k&lt;code&gt;"), and the message windows.</summary>
    public static partial class Util
    {
        static string Text(string kind, object code, string fallback)
        {
            object r = Func.GetResource("TCoreAPI." + kind + ".k" + code, fallback);
            return r == null ? fallback : r.ToString();
        }

        public static string GetTimeInForceText(int timeInForce) { return Text("TimeInForce", timeInForce, timeInForce.ToString()); }

        public static string GetOrderTypeText(int orderType) { return Text("OrderType", orderType, orderType.ToString()); }

        /// <summary>The message of a failed new-order call's return code.</summary>
        public static string GetNewOrderErrorMsg(int ret) { return Text("NewOrderError", ret, ret.ToString()); }

        /// <summary>The message of an error code from the brokers' error tables (ReadINI.ErrCode); "" for an unknown code.</summary>
        public static string GetErrorCodeString(string code)
        {
            List<Dictionary<string, string>> tables;
            lock (ReadINI.ErrCode.dict_broker_errCode) tables = ReadINI.ErrCode.dict_broker_errCode.Values.ToList();
            foreach (var table in tables)
            {
                string msg;
                if (table.TryGetValue(code ?? "", out msg)) return msg;
            }
            return "";
        }

        /// <summary>A report's text, replaced by the error table's message when the report has an error code.</summary>
        public static string ExecTypeTextToErrorMessage(string execTypeText, int errorCode)
        {
            if (errorCode == 0) return execTypeText ?? "";
            string msg = GetErrorCodeString(errorCode.ToString());
            return msg == "" ? execTypeText ?? "" : msg;
        }

        /// <summary>The broker's name from the broker list (ReadINI.BrokerList2); the ID itself when the list lacks it.</summary>
        public static string GetBrokerName(string brokerID)
        {
            if (ReadINI.BrokerList2.dict_BrokerList.Count == 0) new ReadINI.BrokerList2();
            string name;
            return ReadINI.BrokerList2.dict_BrokerList.TryGetValue(brokerID ?? "", out name) && name != "" ? name : brokerID ?? "";
        }

        /// <summary>Asks, in a modal window, to go on with the message of a status (DIALOG_STATUS) about a symbol; answers the closed window.</summary>
        public static Window ShowDialogMessage(int status, string text, Window owner)
        {
            return Ask(Text("DialogStatus", status, "{0}").Replace("{0}", text ?? ""), owner);
        }

        /// <summary>Asks, in a modal window, to go on with a market order the message warns about.</summary>
        public static Window ShowMarketDialogMessage(string message, Window owner, string symbol)
        {
            return Ask(message + Environment.NewLine + GetProductShowName(symbol), owner);
        }

        static Window Ask(string message, Window owner)
        {
            var w = new DialogWindow(false);
            w.txtBlock1.Text = message;
            if (owner != null && owner.IsLoaded) w.Owner = owner;
            else w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            w.ShowDialog();
            return w;
        }

        /// <summary>
        /// Decrypts base64 text with the RSA private key of the program (TCoreAPI.key beside it, in
        /// the XML form); "" when there is no key or the text does not decrypt with it.
        /// </summary>
        public static string RSADecrypt(string cipher)
        {
            try
            {
                string keyFile = System.IO.Path.Combine(AppContext.BaseDirectory, "TCoreAPI.key");
                if (string.IsNullOrEmpty(cipher) || !System.IO.File.Exists(keyFile)) return "";
                using (var rsa = System.Security.Cryptography.RSA.Create())
                {
                    rsa.FromXmlString(System.IO.File.ReadAllText(keyFile));
                    byte[] plain = rsa.Decrypt(Convert.FromBase64String(cipher), System.Security.Cryptography.RSAEncryptionPadding.Pkcs1);
                    return System.Text.Encoding.UTF8.GetString(plain);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Util", ex);
                return "";
            }
        }

        /// <summary>Fills the legs of a spread order whose symbol is "legA^legB": buying the spread buys leg A and sells leg B.</summary>
        public static TCTradeWrapperAPILib.NOPFutOpt FillSpreadOrderSymbolSide(TCTradeWrapperAPILib.NOPFutOpt order)
        {
            string[] legs = (order.Symbol ?? "").Split('^');
            if (legs.Length < 2) return order;
            order.SymbolA = legs[0];
            order.SymbolB = legs[1];
            order.Side1 = order.Side;
            order.Side2 = order.Side == 1 ? 2 : 1;
            return order;
        }

        /// <summary>Moves a window that lies outside the screen back into the work area.</summary>
        public static void ShowWindowInCurrentScreen(Window window)
        {
            Rect area = SystemParameters.WorkArea;
            if (window.Left + window.ActualWidth > area.Right) window.Left = area.Right - window.ActualWidth;
            if (window.Top + window.ActualHeight > area.Bottom) window.Top = area.Bottom - window.ActualHeight;
            if (window.Left < area.Left) window.Left = area.Left;
            if (window.Top < area.Top) window.Top = area.Top;
        }

        /// <summary>
        /// Shows a small window with the title and message on the program's UI thread and runs the
        /// work there once the window is drawn (the work may touch the caller's windows); returns
        /// when the work is done. Callable from any thread (018 calls it from a worker thread).
        /// </summary>
        public static void ShowProgress(string title, string message, double opacity, DoWork work)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var w = new Window
                {
                    Title = title, Width = 320, Height = 100, Opacity = opacity, WindowStyle = WindowStyle.ToolWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen, Content = new System.Windows.Controls.TextBlock { Text = message, Margin = new Thickness(12) }
                };
                w.ContentRendered += (s, e) => w.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    try { work(); }
                    finally { w.Close(); }
                }));
                w.ShowDialog();
            }));
        }
    }

    public static class Trade
    {
        /// <summary>A trade client connected to the trading core with the program's service key; null when the core refuses it.</summary>
        public static TCTradeWrapperAPILib.CTCTradeAPIEx GetConnection(Enum loginType)
        {
            var api = new TCTradeWrapperAPILib.CTCTradeAPIEx();
            return api.Connect(".", Func.GetAppGlobalPermanentData("TCSystemName", ""), Util.RSADecrypt(Prop.AppServiceKey), 0) > 0 ? api : null;
        }

        /// <summary>The text of a report's exec type.</summary>
        public static string GetExecTypeText(int execType)
        {
            object r = Func.GetResource("TCoreAPI.ExecType.k" + execType, execType.ToString());
            return r == null ? execType.ToString() : r.ToString();
        }
    }
}
