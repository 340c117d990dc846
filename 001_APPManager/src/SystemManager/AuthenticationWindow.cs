using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// A broker's identity check of one account, listed by "broker-account". No code opens one, so
    /// the list stays empty; TradeAccount's status handler closes the open ones of an account that
    /// logs in or out.
    /// </summary>
    public class AuthenticationWindow : Window
    {
        public static readonly Dictionary<string, AuthenticationWindow> dict_win = new Dictionary<string, AuthenticationWindow>();
    }

    /// <summary>
    /// A broker's two-step check of one account, listed by "broker-account"; the login error
    /// handler shows its message in textBlock_msg. No code opens one either.
    /// </summary>
    public class AuthenticationTwoStepWindow : Window
    {
        public static readonly Dictionary<string, AuthenticationTwoStepWindow> dict_win = new Dictionary<string, AuthenticationTwoStepWindow>();
        public readonly TextBlock textBlock_msg = new TextBlock();
    }
}
