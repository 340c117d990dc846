/*
 * Holds the state of a login form as bindable properties and raises PropertyChanged for each
 * change so bound controls refresh. Every setter ignores a value equal to the stored one, then
 * stores it and notifies by name. Some setters also update a derived property: the ID, password
 * and security code setters switch their watermark visibility, and the login and same-PIN flags
 * both notify the computed PINEnable. The constructor sets starting values and reads the
 * force-login flag from UserSetting.ini under the app's root path.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using TCoreAPI;

namespace APPManager
{
    public class LoginData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every property setter routes through here; with no subscribers the event is null and
        /// nothing is raised.
        /// </summary>
        protected void Notify(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private int _MobileSection;
        private string _Id;
        private string _Pwd;
        private string _ErrMsg;
        private bool _LoginEnable;
        private bool _RegisterEnable;
        private bool _ShowErrMsg;
        private Visibility _IDWatermarkVisibility;
        private Visibility _PwdWatermarkVisibility;
        private Visibility _PwdWatermarkVisibility2;
        private Visibility _PwdWatermarkVisibility3;
        private Visibility _PINWatermarkVisibility;
        private Visibility _PINVisibility = Visibility.Collapsed;
        private string _PIN;
        private bool _PINSamePwd = false;
        private string _SecurityCode;
        private Visibility _SecurityCodeWatermarkVisibility;
        private Visibility _NewPwdWatermarkVisibility;
        private bool _ForceLogin;

        public LoginData()
        {
            // -1 is the starting value, so a first assignment of 0 or more differs from it and
            // raises a notification.
            _MobileSection = -1;
            // Id starts as "" while Pwd and PIN start as null, so the first assignment of "" to
            // Pwd still passes its equality check.
            _Id = "";
            _ErrMsg = "";
            _LoginEnable = true;
            _RegisterEnable = true;
            _ShowErrMsg = true;
            _SecurityCode = "";
            // The ID and password watermarks start Visible to match the empty fields; the
            // security-code and new-password watermarks start Collapsed and appear only once a
            // setter or caller changes them.
            _IDWatermarkVisibility = Visibility.Visible;
            _PwdWatermarkVisibility = Visibility.Visible;
            _PwdWatermarkVisibility2 = Visibility.Visible;
            _PwdWatermarkVisibility3 = Visibility.Visible;
            _PINWatermarkVisibility = Visibility.Visible;
            _SecurityCodeWatermarkVisibility = Visibility.Collapsed;
            _NewPwdWatermarkVisibility = Visibility.Collapsed;

            //ForceLogin
            String ININame = I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini";
            String forceLogin = Util.ReadString("AppManager", "ForceLogin", "0", ININame, "utf-8", 1024);
            // Only "0" and "1" are recognized; any other text leaves _ForceLogin at its default of
            // false.
            if (forceLogin == "0") { _ForceLogin = false; }
            else if (forceLogin == "1") { _ForceLogin = true; }
        }

        public int MobileSection
        {
            get { return _MobileSection; }
            set
            {
                // The equality guard keeps bindings from receiving change events when nothing
                // changed.
                if (_MobileSection == value) return;
                _MobileSection = value;
                Notify("MobileSection");
            }
        }

        public String Id
        {
            get { return _Id; }
            set
            {
                //特定系統要求限制帳號最大長度為10
                if (MainContent.TCSystemName.Contains("CYVEMEX") && value.Length > 10) return;

                if (_Id == value) return;
                _Id = value;
                Notify("Id");
                // Id_Show is computed from _Id, so its change is announced together with Id.
                Notify("Id_Show");
                // The watermark follows emptiness: "" shows it, and any other text hides it.
                if (_Id == "")
                {
                    IDWatermarkVisibility = Visibility.Visible;
                }
                else {
                    IDWatermarkVisibility = Visibility.Collapsed;
                }
            }
        }

        public String Id_Show
        {
            // The masked form is recomputed from _Id on every read; the empty setter discards
            // writes, so a two-way binding has no effect.
            get { return Util.MaskID(_Id); }
            set
            {
            }
        }

        public String Pwd
        {
            get { return _Pwd; }
            set
            {
                if (_Pwd == value) return;
                _Pwd = value;
                Notify("Pwd");
                // Only the empty string shows the watermark; assigning null after a non-null value
                // hides it.
                if (_Pwd == "")
                {
                    PwdWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    PwdWatermarkVisibility = Visibility.Collapsed;
                }
            }
        }

        public String ErrMsg
        {
            get { return _ErrMsg; }
            set
            {
                if (_ErrMsg == value) return;
                _ErrMsg = value;
                Notify("ErrMsg");
            }
        }

        public bool LoginEnable
        {
            get { return _LoginEnable; }
            set
            {
                if (_LoginEnable == value) return;
                _LoginEnable = value;
                Notify("LoginEnable");
                // PINEnable depends on LoginEnable, so its bindings are told to re-read it.
                Notify("PINEnable");
            }
        }

        //是否可將密碼複製至PIN
        public bool PINEnable
        {
            get
            {
                // For example, with LoginEnable true and PINSamePwd true the result is false; with
                // PINSamePwd false it mirrors LoginEnable.
                if (this.PINSamePwd) { return false; }
                return this.LoginEnable;
            }
            // Writes are discarded because the value is always derived from PINSamePwd and
            // LoginEnable.
            set
            {
            }
        }

        public bool RegisterEnable
        {
            get { return _RegisterEnable; }
            set
            {
                if (_RegisterEnable == value) return;
                _RegisterEnable = value;
                Notify("RegisterEnable");
            }
        }

        public bool ShowErrMsg
        {
            get { return _ShowErrMsg; }
            set
            {
                if (_ShowErrMsg == value) return;
                _ShowErrMsg = value;
                Notify("ShowErrMsg");
            }
        }

        public bool ForceLogin
        {
            get { return _ForceLogin; }
            set
            {
                if (_ForceLogin == value) return;
                _ForceLogin = value;
                Notify("ForceLogin");
            }
        }

        public Visibility IDWatermarkVisibility
        {
            get { return _IDWatermarkVisibility; }
            set
            {
                if (_IDWatermarkVisibility == value) return;
                _IDWatermarkVisibility = value;
                Notify("IDWatermarkVisibility");
            }
        }

        public Visibility PwdWatermarkVisibility
        {
            get { return _PwdWatermarkVisibility; }
            set
            {
                if (_PwdWatermarkVisibility == value) return;
                _PwdWatermarkVisibility = value;
                Notify("PwdWatermarkVisibility");
            }
        }

        /// <summary>
        /// No setter in this class drives this value or PwdWatermarkVisibility3, so callers must
        /// set them directly.
        /// </summary>
        public Visibility PwdWatermarkVisibility2
        {
            get { return _PwdWatermarkVisibility2; }
            set
            {
                if (_PwdWatermarkVisibility2 == value) return;
                _PwdWatermarkVisibility2 = value;
                Notify("PwdWatermarkVisibility2");
            }
        }

         public Visibility PwdWatermarkVisibility3  
        {
            get { return _PwdWatermarkVisibility3; }
            set
            {
                if (_PwdWatermarkVisibility3 == value) return;
                _PwdWatermarkVisibility3 = value;
                Notify("PwdWatermarkVisibility3");
            }
        }

        public Visibility PINWatermarkVisibility
        {
            get { return _PINWatermarkVisibility; }
            set
            {
                if (_PINWatermarkVisibility == value) return;
                _PINWatermarkVisibility = value;
                Notify("PINWatermarkVisibility");
            }
        }

        public Visibility PINVisibility
        {
            get { return _PINVisibility; }
            set
            {
                if (_PINVisibility == value) return;
                _PINVisibility = value;
                Notify("PINVisibility");
            }
        }

        public String PIN
        {
            get { return _PIN; }
            set
            {
                // Unlike Id and Pwd, this setter does not change PINWatermarkVisibility; callers
                // must update it themselves.
                if (_PIN == value) return;
                _PIN = value;
                Notify("PIN");
            }
        }

        //交易密碼＝登入密碼
        public bool PINSamePwd
        {
            get { return _PINSamePwd; }
            set
            {
                if (_PINSamePwd == value) return;
                _PINSamePwd = value;
                Notify("PINSamePwd");
                // Changing this flag flips PINEnable, so its bindings are notified as well.
                Notify("PINEnable");
            }
        }

        public String SecurityCode
        {
            get { return _SecurityCode; }
            set
            {
                if (_SecurityCode == value) return;
                _SecurityCode = value;
                Notify("SecurityCode");
                // The watermark starts Collapsed, but the first non-empty then emptied code makes
                // it Visible.
                if (_SecurityCode == "")
                {
                    SecurityCodeWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    SecurityCodeWatermarkVisibility = Visibility.Collapsed;
                }
            }
        }

        public Visibility SecurityCodeWatermarkVisibility
        {
            get { return _SecurityCodeWatermarkVisibility; }
            set
            {
                if (_SecurityCodeWatermarkVisibility == value) return;
                _SecurityCodeWatermarkVisibility = value;
                Notify("SecurityCodeWatermarkVisibility");
            }
        }

        public Visibility NewPwdWatermarkVisibility
        {
            get { return _NewPwdWatermarkVisibility; }
            set
            {
                if (_NewPwdWatermarkVisibility == value) return;
                _NewPwdWatermarkVisibility = value;
                Notify("NewPwdWatermarkVisibility");
            }
        }
    }
}
