/*
 * Holds the values a trade account login form edits (broker, id, passwords, PIN, app id, license
 * key, certificate path and password, error message) and raises INotifyPropertyChanged so bound
 * controls follow each change. Every setter compares against the stored value and returns early
 * when they are equal, so a notification fires only on a real change. Text setters then set a
 * matching watermark Visibility through its own property: Visible when the text is exactly empty
 * and Collapsed otherwise. That property's setter notifies again only when the visibility actually
 * flips. The constructor seeds empty strings and Visible watermarks directly in the fields, so the
 * starting state already matches that rule and raises no events.
 */
using System.ComponentModel;
using System.Timers;
using System.Collections.Concurrent;
using System.Windows;

namespace APPManager.SystemManager
{
    /// <summary>
    /// View-model for one login form instance; each public property is a plain stored value with
    /// change notification, except that the text properties also drive a paired watermark property.
    /// </summary>
    public class TradeAccountLoginData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until a binding or other listener subscribes, which is why Notify checks it
        /// before invoking.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; the name must match the public property name
        /// exactly, or a bound control will not refresh, so a property rename must also update its
        /// string literal.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Writes the backing fields rather than the properties, so no PropertyChanged events fire
        /// during construction and no watermark logic runs; the values chosen already satisfy the
        /// empty-text-means-visible-watermark rule.
        /// </summary>
        public TradeAccountLoginData()
        {
            _Broker = "";
            _Id = "";
            _Pwd = "";
            _Pwd2 = "";
            _Pwd3 = "";
            _PIN = "";
            _AppID = "";
            _LicenseKey = "";
            _ErrMsg = "";
            // The error message display starts enabled even though the message itself is empty.
            _ShowErrMsg = true;
            _CertPath = "";
            _CertPwd = "";
            // Connect type visibility is not tied to any text field here; it only changes when
            // outside code assigns it.
            _ConnectTypeVisibility = Visibility.Visible;

            _IDWatermarkVisibility = Visibility.Visible;
            _PwdWatermarkVisibility = Visibility.Visible;
            _Pwd2WatermarkVisibility = Visibility.Visible;
            _Pwd3WatermarkVisibility = Visibility.Visible;
            _PINWatermarkVisibility = Visibility.Visible;
            _AppIDWatermarkVisibility = Visibility.Visible;
            _LicenseKeyWatermarkVisibility = Visibility.Visible;
            _CertPathWatermarkVisibility = Visibility.Visible;
            _CertPwdWatermarkVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Backing fields for the bindable properties; nothing in this class writes them except the
        /// constructor and the matching setters.
        /// </summary>
        private string _Broker;    
        private string _Id;     
        private string _Pwd;       
        private string _Pwd2;     
        private string _Pwd3;    
        private string _PIN;     
        private string _AppID;  
        private string _LicenseKey;  
        private string _ErrMsg;  
        private bool   _ShowErrMsg;
        private string _CertPath;
        private string _CertPwd;  

        private Visibility _ConnectTypeVisibility;

        private Visibility _IDWatermarkVisibility;
        private Visibility _PwdWatermarkVisibility;
        private Visibility _Pwd2WatermarkVisibility;
        private Visibility _Pwd3WatermarkVisibility;
        private Visibility _PINWatermarkVisibility;
        private Visibility _AppIDWatermarkVisibility;
        private Visibility _LicenseKeyWatermarkVisibility;
        private Visibility _CertPathWatermarkVisibility;
        private Visibility _CertPwdWatermarkVisibility;
        /// <summary>
        /// Not set in the constructor, so it starts at the bool default, false.
        /// </summary>
        private bool _PINSamePwd;
        public string Broker
        {
            set
            {
                // String == compares by value, so assigning an equal but distinct string instance
                // is ignored and raises no event.
                if (_Broker == value)
                {
                    return;
                }
                _Broker = value;
                Notify("Broker");
            }
            get
            {
                return _Broker;
            }
        }

        public string Id
        {
            set
            {
                if (_Id == value)
                {
                    return;
                }
                _Id = value;
                Notify("Id");
                // Only the exact empty string shows the watermark; for example, setting Id to
                // "abc" collapses it, setting it back to "" shows it, and null or a single space
                // counts as non-empty and leaves it collapsed.
                if (_Id == "")
                {
                    // Assigned through the property, not the field, so IDWatermarkVisibility
                    // raises its own notification, but only if the visibility actually changed.
                    IDWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    IDWatermarkVisibility = Visibility.Collapsed;
                }
            }
            get
            {
                return _Id;
            }
        }
        public string Pwd
        {
            set
            {
                if (_Pwd == value)
                {
                    return;
                }
                _Pwd = value;
                Notify("Pwd");
                // Same rule as Id: the password watermark is visible only while the stored
                // password is exactly "".
                if (_Pwd == "")
                {
                    PwdWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    PwdWatermarkVisibility = Visibility.Collapsed;
                }
            }
            get
            {
                return _Pwd;
            }
        }
        public string Pwd2
        {
            set
            {
                if (_Pwd2 == value)
                {
                    return;
                }
                _Pwd2 = value;
                Notify("Pwd2");
                // The second password follows the same empty-text rule for its own watermark,
                // independent of the first password.
                if (_Pwd2 == "")
                {
                    Pwd2WatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    Pwd2WatermarkVisibility = Visibility.Collapsed;
                }
            }
            get
            {
                return _Pwd2;
            }
        }
        public string Pwd3
        {
            set
            {
                if (_Pwd3 == value)
                {
                    return;
                }
                _Pwd3 = value;
                Notify("Pwd3");
                // The third password likewise drives only its own watermark.
                if (_Pwd3 == "")
                {
                    Pwd3WatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    Pwd3WatermarkVisibility = Visibility.Collapsed;
                }
            }
            get
            {
                return _Pwd3;
            }
        }
        public string PIN
        {
            set
            {
                if (_PIN == value)
                {
                    return;
                }
                _PIN = value;
                Notify("PIN");
                // The PIN watermark tracks only the PIN text; PINSamePwd does not affect it here.
                if (_PIN == "")
                {
                    PINWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    PINWatermarkVisibility = Visibility.Collapsed;
                }
            }
            get
            {
                return _PIN;
            }
        }
        public string AppID
        {
            set
            {
                if (_AppID == value)
                {
                    return;
                }
                _AppID = value;
                Notify("AppID");
                // AppID drives AppIDWatermarkVisibility with the same exact-empty test.
                if (_AppID == "")
                {
                    AppIDWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    AppIDWatermarkVisibility = Visibility.Collapsed;
                }
            }
            get
            {
                return _AppID;
            }
        }
        public string LicenseKey
        {
            set
            {
                if (_LicenseKey == value)
                {
                    return;
                }
                _LicenseKey = value;
                Notify("LicenseKey");
                // LicenseKey drives LicenseKeyWatermarkVisibility with the same exact-empty test.
                if (_LicenseKey == "")
                {
                    LicenseKeyWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    LicenseKeyWatermarkVisibility = Visibility.Collapsed;
                }
            }
            get
            {
                return _LicenseKey;
            }
        }
        /// <summary>
        /// Has no watermark pairing; it only stores the text and notifies.
        /// </summary>
        public string ErrMsg
        {
            set
            {
                if (_ErrMsg == value)
                {
                    return;
                }
                _ErrMsg = value;
                Notify("ErrMsg");
            }
            get
            {
                return _ErrMsg;
            }
        }
        /// <summary>
        /// Stored independently of ErrMsg; changing the message never changes this flag, and the
        /// reverse is also true.
        /// </summary>
        public bool ShowErrMsg
        {
            set
            {
                if (_ShowErrMsg == value)
                {
                    return;
                }
                _ShowErrMsg = value;
                Notify("ShowErrMsg");
            }
            get
            {
                return _ShowErrMsg;
            }
        }
        public string CertPath
        {
            set
            {
                if (_CertPath == value)
                {
                    return;
                }
                _CertPath = value;
                Notify("CertPath");
                // The certificate path watermark shows only while the path is exactly empty; no
                // check is made that the path exists.
                if (_CertPath == "")
                {
                    CertPathWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    CertPathWatermarkVisibility = Visibility.Collapsed;
                }
            }
            get
            {
                return _CertPath;
            }
        }
        public string CertPwd
        {
            set
            {
                if (_CertPwd == value)
                {
                    return;
                }
                _CertPwd = value;
                Notify("CertPwd");
                // The certificate password drives its own watermark with the same exact-empty
                // test.
                if (_CertPwd == "")
                {
                    CertPwdWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    CertPwdWatermarkVisibility = Visibility.Collapsed;
                }
            }
            get
            {
                return _CertPwd;
            }
        }

        /// <summary>
        /// Plain notifying property; nothing else in this class reads or sets it.
        /// </summary>
        public Visibility ConnectTypeVisibility
        {
            set
            {
                if (_ConnectTypeVisibility == value)
                {
                    return;
                }
                _ConnectTypeVisibility = value;
                Notify("ConnectTypeVisibility");
            }
            get
            {
                return _ConnectTypeVisibility;
            }
        }

        /// <summary>
        /// Public setter, so outside code can force the watermark on or off; the next change to Id
        /// assigns it again from the text.
        /// </summary>
        public Visibility IDWatermarkVisibility
        {
            set
            {
                if (_IDWatermarkVisibility == value)
                {
                    return;
                }
                _IDWatermarkVisibility = value;
                Notify("IDWatermarkVisibility");
            }
            get
            {
                return _IDWatermarkVisibility;
            }
        }
        /// <summary>
        /// Normally set by the Pwd setter; a direct assignment holds only until Pwd next changes.
        /// </summary>
        public Visibility PwdWatermarkVisibility
        {
            set
            {
                if (_PwdWatermarkVisibility == value)
                {
                    return;
                }
                _PwdWatermarkVisibility = value;
                Notify("PwdWatermarkVisibility");
            }
            get
            {
                return _PwdWatermarkVisibility;
            }
        }
        /// <summary>
        /// Normally set by the Pwd2 setter; the same override rule applies.
        /// </summary>
        public Visibility Pwd2WatermarkVisibility
        {
            set
            {
                if (_Pwd2WatermarkVisibility == value)
                {
                    return;
                }
                _Pwd2WatermarkVisibility = value;
                Notify("Pwd2WatermarkVisibility");
            }
            get
            {
                return _Pwd2WatermarkVisibility;
            }
        }
        /// <summary>
        /// Normally set by the Pwd3 setter; the same override rule applies.
        /// </summary>
        public Visibility Pwd3WatermarkVisibility
        {
            set
            {
                if (_Pwd3WatermarkVisibility == value)
                {
                    return;
                }
                _Pwd3WatermarkVisibility = value;
                Notify("Pwd3WatermarkVisibility");
            }
            get
            {
                return _Pwd3WatermarkVisibility;
            }
        }
        /// <summary>
        /// Normally set by the PIN setter; the same override rule applies.
        /// </summary>
        public Visibility PINWatermarkVisibility
        {
            set
            {
                if (_PINWatermarkVisibility == value)
                {
                    return;
                }
                _PINWatermarkVisibility = value;
                Notify("PINWatermarkVisibility");
            }
            get
            {
                return _PINWatermarkVisibility;
            }
        }
        /// <summary>
        /// Normally set by the AppID setter; the same override rule applies.
        /// </summary>
        public Visibility AppIDWatermarkVisibility
        {
            set
            {
                if (_AppIDWatermarkVisibility == value)
                {
                    return;
                }
                _AppIDWatermarkVisibility = value;
                Notify("AppIDWatermarkVisibility");
            }
            get
            {
                return _AppIDWatermarkVisibility;
            }
        }
        /// <summary>
        /// Normally set by the LicenseKey setter; the same override rule applies.
        /// </summary>
        public Visibility LicenseKeyWatermarkVisibility
        {
            set
            {
                if (_LicenseKeyWatermarkVisibility == value)
                {
                    return;
                }
                _LicenseKeyWatermarkVisibility = value;
                Notify("LicenseKeyWatermarkVisibility");
            }
            get
            {
                return _LicenseKeyWatermarkVisibility;
            }
        }
        /// <summary>
        /// Normally set by the CertPath setter; the same override rule applies.
        /// </summary>
        public Visibility CertPathWatermarkVisibility
        {
            set
            {
                if (_CertPathWatermarkVisibility == value)
                {
                    return;
                }
                _CertPathWatermarkVisibility = value;
                Notify("CertPathWatermarkVisibility");
            }
            get
            {
                return _CertPathWatermarkVisibility;
            }
        }
        /// <summary>
        /// Normally set by the CertPwd setter; the same override rule applies.
        /// </summary>
        public Visibility CertPwdWatermarkVisibility
        {
            set
            {
                if (_CertPwdWatermarkVisibility == value)
                {
                    return;
                }
                _CertPwdWatermarkVisibility = value;
                Notify("CertPwdWatermarkVisibility");
            }
            get
            {
                return _CertPwdWatermarkVisibility;
            }
        }

        /// <summary>
        /// Only stores and announces the flag; nothing in this class compares PIN with Pwd or
        /// copies one into the other when it changes.
        /// </summary>
        public bool PINSamePwd
        {
            set
            {
                if (_PINSamePwd == value)
                {
                    return;
                }
                _PINSamePwd = value;
                Notify("PINSamePwd");
            }
            get
            {
                return _PINSamePwd;
            }
        }
    }
}
