/*
 * Holds one trade account's row state for a WPF connection list: broker and investor identity,
 * credentials, connection status and per-row UI flags, with PropertyChanged raised so bound
 * controls refresh. Colors, visibilities, button text and some enable flags have no backing field
 * and are recomputed on every read from stored fields, global settings and TradeAccount's broker
 * tables. For that reason each base setter also notifies the names of the values derived from it.
 * Choosing a broker, in the constructor or through SelectBrokerID, looks up that broker's
 * certificate and license requirements. A change of Status also pushes refreshes into
 * ConnectionWindow.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using I4Framework;

namespace APPManager.SystemManager
{
	public class ConnectionData  : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for the given name and does nothing when no listener is attached.
		/// Names are plain strings, so a misspelt name compiles but leaves the bound control stale.
		/// </summary>
		protected void Notify(string propName)
		{
			if (PropertyChanged != null){
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
			}
		}

		/// <summary>
		/// Always reads as an empty string and discards writes.
		/// </summary>
		public string RowTitle
		{
			get
			{
				return "";		
			}
			set
			{
			}
		}

		public string AppID
		{
			get
			{
				return _AppID;
			}
			set
			{
				if(_AppID == value) return;
				_AppID = value;
				Notify("AppID");
			}
		}

		public string LicenseKey
		{
			get
			{
				return _LicenseKey;
			}
			set
			{
				if(_LicenseKey == value) return;
				_LicenseKey = value;
				Notify("LicenseKey");
			}
		}

		/// <summary>
		/// Starts at 1, which shows the green light with every action enabled.
		/// </summary>
		private int _LightStatus = 1;
		public int LightStatus
		{
			get
			{
				return _LightStatus;
			}
			set
			{
				// Equal values return early, so neither notifications nor the enable-flag reset
				// run for a repeated value.
				if (_LightStatus == value) return;
				_LightStatus = value;
				// LightColor and LightVisibility are computed from this value, so they are
				// notified here instead of in setters of their own.
				Notify("LightStatus");
				Notify("LightColor");
				Notify("LightVisibility");
				// Status 0 turns off all five action flags and any other value turns them all on;
				// EnableAutoExtend is never changed here. Example: 0 gives a red light, a visible
				// marker and five disabled actions.
				if(_LightStatus == 0)
				{
					EnableReserveInfo = false;
					EnableSetting = false;
					EnableDelete = false;
					EnableChangePwd = false;
					EnableAutoLogin = false;
				}
				else
				{
					EnableReserveInfo = true;
					EnableSetting = true;
					EnableDelete = true;
					EnableChangePwd = true;
					EnableAutoLogin = true;
				}
			}
		}
		public SolidColorBrush LightColor
		{
			get
			{
				// 0 maps to the red brush and 1 to the green one; any other value, such as 2,
				// falls through to gray.
				if(LightStatus == 0)
				{
					return StatusBar.brush_red;
				}
				else if(LightStatus == 1)
				{
					return StatusBar.brush_green;
				}
				return Brushes.Gray;
			}
			set{}
		}

		public Visibility LightVisibility
		{
			get
			{
				// The marker shows only in the 0 state; Hidden keeps its layout space when it is
				// not shown.
				if(LightStatus == 0)
				{
					return Visibility.Visible;
				}
				return Visibility.Hidden;
			}
			set{}
		}

		private bool _EnableReserveInfo = true;
		public bool EnableReserveInfo
		{
			get
			{
				return _EnableReserveInfo;
			}
			set
			{
				if (_EnableReserveInfo == value) return;
				_EnableReserveInfo = value;
				Notify("EnableReserveInfo");
			}
		}
		private bool _EnableSetting = true;
		public bool EnableSetting
		{
			get
			{
				return _EnableSetting;
			}
			set
			{
				if (_EnableSetting == value) return;
				_EnableSetting = value;
				Notify("EnableSetting");
			}
		}
		private bool _EnableDelete = true;
		public bool EnableDelete
		{
			get
			{
				return _EnableDelete;
			}
			set
			{
				if (_EnableDelete == value) return;
				_EnableDelete = value;
				Notify("EnableDelete");
			}
		}
		private bool _EnableChangePwd = true;
		public bool EnableChangePwd
		{
			get
			{
				return _EnableChangePwd;
			}
			set
			{
				if (_EnableChangePwd == value) return;
				_EnableChangePwd = value;
				Notify("EnableChangePwd");
			}
		}
		private bool _EnableAutoLogin = true;
		public bool EnableAutoLogin
		{
			get
			{
				return _EnableAutoLogin;
			}
			set
			{
				if (_EnableAutoLogin == value) return;
				_EnableAutoLogin = value;
				Notify("EnableAutoLogin");
			}
		}
		/// <summary>
		/// Unlike the other action flags, this one starts off.
		/// </summary>
		private bool _EnableAutoExtend = false;
		public bool EnableAutoExtend
		{
			get
			{
				return _EnableAutoExtend;
			}
			set
			{
				if (_EnableAutoExtend == value) return;
				_EnableAutoExtend = value;
				Notify("EnableAutoExtend");
			}
		}

		private string _NeedQuotePwd = "";
		public string NeedQuotePwd
		{
			get
			{
				return _NeedQuotePwd;
			}
			set
			{
				if(_NeedQuotePwd == value) return;
				_NeedQuotePwd = value;
				Notify("NeedQuotePwd");
			}
		}

		private string _Level = "";
		public string Level
		{
			get
			{
				return _Level;
			}
			set
			{
				if(_Level == value) return;
				_Level = value;
				Notify("Level");
			}
		}
		
		private string _AccountType = "";
		public string AccountType
		{
			get
			{
				return _AccountType;
			}
			set
			{
				if(_AccountType == value) return;
				_AccountType = value;
				Notify("AccountType");
				Notify("VisibilityAutoSettlement");
			}
		}
		private int _AccountStatus = 1;
		/// <summary>
		/// AccountStatus matters only when a remote BrokerListUrl is configured; in that case it
		/// decides the login button's text and state and the info marker.
		/// </summary>
		public int AccountStatus
		{
			get
			{
				return _AccountStatus;
			}
			set
			{
				if (_AccountStatus == value) return;
				_AccountStatus = value;
				Notify("AccountStatus");
				Notify("LoginEnabled");
				Notify("LoginButtonContent");
				Notify("InfoVisibility");
			}
		}

		private string _Type = "";
		public string Type
		{
			get
			{
				return _Type;
			}
			set
			{
				if(_Type == value) return;
				_Type = value;
				Notify("Type");
			}
		}

		private string _BrokerName = "";
		public string BrokerName
		{
			get
			{
				return _BrokerName;
			}
			set
			{
				if(_BrokerName == value) return;
				_BrokerName = value;
				Notify("BrokerName");
			}
		}
	
		private int _BrokerType = 0;
		public int BrokerType
		{
			get
			{
				return _BrokerType;
			}
			set
			{
				if(_BrokerType == value) return;
				_BrokerType = value;
				Notify("BrokerType");
				// VisibilityAutoSettlement reads BrokerType, so it is notified here as well.
				Notify("VisibilityAutoSettlement");
			}
		}

		private string _BrokerGroup = "";
		public string BrokerGroup
		{
			get
			{
				return _BrokerGroup;
			}
			set
			{
				if(_BrokerGroup == value) return;
				_BrokerGroup = value;
				Notify("BrokerGroup");
			}
		}

		private string _BrokerID = "";
		public string BrokerID
		{
			get
			{
				return _BrokerID;
			}
			set
			{
				if(_BrokerID == value) return;
				_BrokerID = value;
				Notify("BrokerID");
			}
		}

		private string _SelectBrokerID = "";
		/// <summary>
		/// Changing the selected broker recomputes NeedCert, NeedAppID and NeedLicenseKey with the
		/// same mapping the constructor uses, so the two blocks must change together.
		/// </summary>
		public string SelectBrokerID
		{
			get
			{
				return _SelectBrokerID;
			}
			set
			{
				if (_SelectBrokerID == value) return;
				_SelectBrokerID = value;
				Notify("SelectBrokerID");

				// A certificate code of "1" asks for a PIN and "3" asks for a path and password;
				// any other code, or a broker missing from the table, needs nothing.
				if(TradeAccount.dict_broker_NeedCert.ContainsKey(_SelectBrokerID))
				{
					if(TradeAccount.dict_broker_NeedCert[_SelectBrokerID] == "1")
					{
						// Assigning through the property rather than the field makes NeedPIN and
						// NeedPathPwd notify too.
						this.NeedCert = NeedCertType.NeedPIN;
					}
					else if(TradeAccount.dict_broker_NeedCert[_SelectBrokerID] == "3")
					{
						this.NeedCert = NeedCertType.NeedPathPwd;
					}
					else
					{
						this.NeedCert = NeedCertType.None;
					}
				}
				else
				{
					this.NeedCert = NeedCertType.None;
				}

				// A license code of "1" needs only an AppID, "2" only a license key and "3" both;
				// other codes or a missing broker need neither. Example: "2" shows the license-key
				// field and hides the AppID field.
				if(TradeAccount.dict_broker_NeedLicenseKey.ContainsKey(_SelectBrokerID))
				{
					if(TradeAccount.dict_broker_NeedLicenseKey[_SelectBrokerID] == "1")
					{
						this.NeedAppID = true;
						this.NeedLicenseKey = false;
					}
					else if(TradeAccount.dict_broker_NeedLicenseKey[_SelectBrokerID] == "2")
					{
						this.NeedAppID = false;
						this.NeedLicenseKey = true;
					}
					else if(TradeAccount.dict_broker_NeedLicenseKey[_SelectBrokerID] == "3")
					{
						this.NeedAppID = true;
						this.NeedLicenseKey = true;
					}
					else
					{
						this.NeedAppID = false;
						this.NeedLicenseKey = false;
					}
				}
				else
				{
					this.NeedAppID = false;
					this.NeedLicenseKey = false;
				}
			}
		}

		private string _Password = "";
		public string Password
		{
			get
			{
				return _Password;
			}
			set
			{
				if(_Password == value) return;
				_Password = value;
				Notify("Password");
			}
		}

		private string _Password_Quote = "";
		public string Password_Quote
		{
			get
			{
				return _Password_Quote;
			}
			set
			{
				if(_Password_Quote == value) return;
				_Password_Quote = value;
				Notify("Password_Quote");
			}
		}


		private string _PIN = "";
		public string PIN
		{
			get
			{
				return _PIN;
			}
			set
			{
				if(_PIN == value) return;
				_PIN = value;
				Notify("PIN");
			}
		}

		private string _CertPath = "";
		private string _CertPwd = "";

		private NeedCertType _NeedCert = NeedCertType.None;
		/// <summary>
		/// NeedPIN and NeedPathPwd are read-only views of this value, so its setter notifies them.
		/// </summary>
		public NeedCertType NeedCert
		{
			get
			{
				return _NeedCert;
			}
			set
			{
				if (_NeedCert == value) return;
				_NeedCert = value;
				Notify("NeedCert");
				Notify("NeedPIN");
				Notify("NeedPathPwd");
			}
		}

		public bool NeedPIN
		{
			get
			{
				if(NeedCert == NeedCertType.NeedPIN)
				{
					return true;
				}
				return false;
			}
			set {}
		}

		public bool NeedPathPwd
		{
			get
			{
				if(NeedCert == NeedCertType.NeedPathPwd)
				{
					return true;
				}
				return false;
			}
			set {}
		}

		private bool _NeedAppID = false;
		public bool NeedAppID
		{
			get
			{
				return _NeedAppID;
			}
			set
			{
				if(_NeedAppID == value) return;
				_NeedAppID = value;
				Notify("NeedAppID");
			}
		}

		private bool _NeedLicenseKey = false;
		public bool NeedLicenseKey
		{
			get
			{
				return _NeedLicenseKey;
			}
			set
			{
				if(_NeedLicenseKey == value) return;
				_NeedLicenseKey = value;
				Notify("NeedLicenseKey");
			}
		}


		private bool _PINSamePwd = false;
		public bool PINSamePwd
		{
			get
			{
				return _PINSamePwd;
			}
			set
			{
				if (_PINSamePwd == value) return;
				_PINSamePwd = value;
				Notify("PINSamePwd");
				Notify("PINEnable");
			}
		}

		private bool _PasswordBoxEnable = true;
		public bool PasswordBoxEnable
		{
			get{
				return _PasswordBoxEnable;
			}
			set{
				if (_PasswordBoxEnable == value) return;
				_PasswordBoxEnable = value;
				Notify("PasswordBoxEnable");
				Notify("PINEnable");
			}
		}
		/// <summary>
		/// The PIN box is off whenever the PIN is the same as the password; otherwise it follows
		/// PasswordBoxEnable. Both of those setters notify this name.
		/// </summary>
		public bool PINEnable
		{
			get
			{
				if (PINSamePwd) return false;
				return PasswordBoxEnable;
			}
			set {}
		}

		private string _InventorID = "";
		public string InventorID
		{
			get
			{
				return _InventorID;
			}
			set
			{
				if(_InventorID == value) return;	
				_InventorID = value;
				Notify("InventorID");
				Notify("DisplayInventorID");
			}
		}

		/// <summary>
		/// The ID is masked with TCoreAPI.Util.MaskID only when Common.IsTW is set and the global
		/// MaskLoginID setting is "1" (its default is "0"). The setting is read on each get, so a
		/// change to it shows only after a new notification or a rebind.
		/// </summary>
		public string DisplayInventorID
		{
			get
			{
				if(Common.IsTW)
				{
					if(Func.GetAppGlobalPermanentData("MaskLoginID", "0", false)=="1")
					{
						return TCoreAPI.Util.MaskID(_InventorID);
					}
					return _InventorID;
				}
				else
				{
					return _InventorID;
				}
			}
			set{}
		}

		private string _InventorID_Quote = "";
		public string InventorID_Quote
		{
			get
			{
				return _InventorID_Quote;
			}
			set
			{
				if(_InventorID_Quote == value) return;
				_InventorID_Quote = value;
				Notify("InventorID_Quote");
			}
		}

		private string _InventorName = "";
		public string InventorName
		{
			get
			{
				return _InventorName;
			}
			set
			{
				if(_InventorName == value) return;	
				_InventorName = value;
				Notify("InventorName");
				Notify("DisplayInventorName");
			}
		}

		/// <summary>
		/// Uses the same MaskID call and the same MaskLoginID setting as DisplayInventorID, but
		/// applies them to the name.
		/// </summary>
		public string DisplayInventorName
		{
			get
			{
				if(Common.IsTW)
				{
					if(Func.GetAppGlobalPermanentData("MaskLoginID", "0", false)=="1")
					{
						return TCoreAPI.Util.MaskID(_InventorName);
					}
					return _InventorName;
				}
				else
				{
					return _InventorName;
				}
			}
			set{}
		}


		private int _Status = 0;
		/// <summary>
		/// Status 2 means connected, 0 disconnected and 1 the in-between state; StatusString and
		/// ColorStatus use the same codes.
		/// </summary>
		public int Status
		{
			get
			{
				return _Status;
			}
			set
			{
				if(_Status == value) return;
				_Status = value;
				Notify("Status");
				Notify("StatusString");
				Notify("ColorStatus");
				Notify("VisibilityConnect");
				Notify("VisibilityDisconnect");
				Notify("VisibilityDelete");
				Notify("VisibilityReserveInfo");
				// Reaching status 2 resets the light to 1, which turns the action flags back on
				// through the LightStatus setter.
				if(Status == 2) this.LightStatus = 1;

				// These calls need ConnectionWindow.self to exist whenever Status changes after
				// construction; the constructor writes _Status directly and so skips them.
				ConnectionWindow.self.UpdateDataStatus();
				ConnectionWindow.self.UpdateDataGridHeight();
				ConnectionWindow.RefreshView();
			}
		}
		public string StatusString
		{
			get
			{
				if(Status == 2)
				{
					return Func.GetResource("SM.k1191", null).ToString();
				}
				else if(Status == 0)
				{
					return Func.GetResource("SM.k1192", null).ToString();
				}
				else if(Status == 1)
				{
					return Func.GetResource("SM.k1193", null).ToString();
				}
				// Codes outside 0 to 2 display as the bare number; for example, 5 shows "5".
				return Status.ToString();
			}
			set
			{
			}
		}

		private int _AutoLogin = 0;
		public int AutoLogin
		{
			get
			{
				return _AutoLogin;
			}
			set
			{
				if(_AutoLogin == value) return;
				_AutoLogin = value;
				Notify("AutoLogin");
			}
		}

		private int _AutoCheckSettlement = 0;
		public int AutoCheckSettlement
		{
			get
			{
				return _AutoCheckSettlement;
			}
			set
			{
				if(_AutoCheckSettlement == value) return;
				_AutoCheckSettlement = value;
				Notify("AutoCheckSettlement");
			}
		}

		public SolidColorBrush ColorStatus
		{
			get
			{
				if(Status == 2)
				{
					// Each read builds a new brush from a fixed color string for statuses 2, 0 and
					// 1; any other status gets LightGray.
					return new BrushConverter().ConvertFromString("#15C23C") as SolidColorBrush;
				}
				else if(Status == 0)
				{
					return new BrushConverter().ConvertFromString("#ED5050") as SolidColorBrush;
				}
				else if(Status == 1)
				{
					return new BrushConverter().ConvertFromString("#EA8223") as SolidColorBrush;
				}
				return Brushes.LightGray;
			}
			set
			{

			}
		}

		private bool _CanDelete = true;
		public bool CanDelete
		{
			get
			{
				return _CanDelete;
			}
			set
			{
				if(_CanDelete == value) return;
				_CanDelete = value;
				Notify("CanDelete");
				Notify("VisibilityDelete");
			}
		}

		public Visibility VisibilityChangePwd
		{
			get
			{
				// The broker currently selected in the row takes priority, and BrokerID is used
				// only when nothing is selected. Example: SelectBrokerID "" with BrokerID "X"
				// looks up "X".
				string id = SelectBrokerID != "" ? SelectBrokerID : BrokerID;
				// The button shows only while connected and only when the broker's change-password
				// entry is exactly 1.
				if(Status == 2 && TradeAccount.dict_broker_canChangePwd.ContainsKey(id)
					&& (TradeAccount.dict_broker_canChangePwd[id] == 1))
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
			set{}
		}

		public Visibility VisibilityConnect
		{
			get
			{
				// Connect and Disconnect use Hidden rather than Collapsed, so the two buttons keep
				// their layout space while swapping.
				if(Status == 0) return Visibility.Visible;
				return Visibility.Hidden;
			}
			set{}
		}

		public Visibility VisibilityDelete
		{
			get
			{
				// The global CanDeleteTradeAccount setting defaults to "1"; any other value hides
				// delete for every row, whatever CanDelete and Status are.
				if( Func.GetAppGlobalPermanentData("CanDeleteTradeAccount", "1", false) == "1")
				{
					if(CanDelete && Status == 0) return Visibility.Visible;
					return Visibility.Hidden;
				}
				else
				{
					return Visibility.Hidden;
				}
			}
			set{}
		}

		public Visibility VisibilityDisconnect
		{
			get
			{
				if(Status == 2) return Visibility.Visible;
				return Visibility.Hidden;
			}
			set{}
		}

		public Visibility VisibilityAutoSettlement
		{
			get
			{
				// TW builds never show auto settlement; other builds show it only for broker type
				// 1 while connected.
				if(Common.IsTW) return Visibility.Collapsed;
				if(BrokerType == 1 && Status == 2) return Visibility.Visible;
				return Visibility.Collapsed;
			}
			set{}
		}

		public Visibility VisibilityReserveInfo
		{
			get
			{
				if(Status == 2)
				{
					// Reserve info shows only while connected and only when communication or
					// dynamic passwords are switched on globally.
					if(Common.EnableCommunicationPassword == "1" || Common.EnableDynamicPassword == "1")
					{
						return Visibility.Visible;
					}
				}
				return Visibility.Collapsed;
			}
			set { }
		}

		public Visibility InfoVisibility
		{
			get
			{
				// InfoVisibility, LoginEnabled and LoginButtonContent branch the same way: GALAXY
				// and TOUCHANCE systems ignore AccountStatus, as does an empty or "local"
				// BrokerListUrl.
				if(MainContent.TCSystemName.StartsWith("GALAXY"))
				{
					return Visibility.Collapsed;
				}
				else if(MainContent.TCSystemName.StartsWith("TOUCHANCE") || Common.version_type == Common.VersionType.TOUCHANCE)
				{
					return Visibility.Collapsed;
				}
				else
				{
					string ss = I4Framework.Func.GetAppGlobalPermanentData("BrokerListUrl", "", false);
					if(ss != "local" && ss != "")
					{
						// With a remote broker list, only AccountStatus 0 shows the info marker.
						if(AccountStatus == 0) return Visibility.Visible;
						return Visibility.Collapsed;
					}
					else
					{
						return Visibility.Collapsed;
					}
				}
			}
			set{}
		}

		public string InfoToolTip
		{
			get
			{
				// The resource text holds literal backslash-n pairs, which are turned into real
				// line breaks for the tooltip.
				return Func.GetResource("APPM.k3310","").ToString().Replace("\\n", Environment.NewLine);
			}
			set{}
		}

		private bool _QuoteEnable = true;
		public bool QuoteEnable
		{
			get
			{
				return _QuoteEnable;
			}
			set
			{
				if(_QuoteEnable == value) return;
				_QuoteEnable = value;
				Notify("QuoteEnable");
			}
		}

		private bool _QuoteChecked = false;
		public bool QuoteChecked
		{
			get
			{
				return _QuoteChecked;
			}
			set
			{
				if(_QuoteChecked == value) return;
				_QuoteChecked = value;
				Notify("QuoteChecked");
			}
		}

		public bool LoginEnabled
		{
			get
			{
				if(MainContent.TCSystemName.StartsWith("GALAXY"))
				{
					return true;
				}
				else if(MainContent.TCSystemName.StartsWith("TOUCHANCE") || Common.version_type == Common.VersionType.TOUCHANCE)
				{
					return true;
				}
				else
				{
					string ss = I4Framework.Func.GetAppGlobalPermanentData("BrokerListUrl", "", false);
					if(ss != "local" && ss != "")
					{
						// With a remote broker list, login is allowed only for AccountStatus 1;
						// for example, 0 and 2 both disable the button.
						if (AccountStatus == 1) return true;
						return false;
					}
					else
					{
						return true;
					}
				}
			}
			set{}
		}

		public string LoginButtonContent
		{
			get
			{
				if(MainContent.TCSystemName.StartsWith("GALAXY"))
				{
					return Func.GetResource("APPM.k3306", "Connect").ToString();
				}
				else if(MainContent.TCSystemName.StartsWith("TOUCHANCE") || Common.version_type == Common.VersionType.TOUCHANCE)
				{
					return Func.GetResource("APPM.k3306", "Connect").ToString();
				}
				else
				{
					string ss = I4Framework.Func.GetAppGlobalPermanentData("BrokerListUrl", "", false);
					if(ss != "local" && ss != "")
					{
						// Status 0 reads "Not reviewed" with a trailing full-width space, 2 reads
						// "Suspended", and any other value falls back to "Connect".
						if (AccountStatus == 0) return Func.GetResource("SM.k152","Not reviewed").ToString() + "　";
						if (AccountStatus == 2) return Func.GetResource("SM.k153", "Suspended").ToString();
						return Func.GetResource("APPM.k3306", "Connect").ToString();
					}
					else
					{
						return Func.GetResource("APPM.k3306", "Connect").ToString();
					}
				}
			}
			set{}
		}

		/// <summary>
		/// Writes backing fields directly, so construction raises no notifications and makes no
		/// ConnectionWindow calls from the Status setter.
		/// </summary>
		public ConnectionData(string brokerId, string inventorId, string inventorName, int status)
		{
			dataobj = this;
			_BrokerID = brokerId;
			_InventorID = inventorId;
			_InventorName = inventorName;
			_Status = status;

			#region //預設選擇上次用的券商代號

			string selectval = "";
			// Pre-selection runs only when the global UseLastBrokerID setting is not "0"; when it
			// is "0", the selection stays empty.
			string isuse = I4Framework.Func.GetAppGlobalPermanentData("UseLastBrokerID", "1", false);
			if(isuse != "0")
			{
				selectval = _BrokerID;
				// For a comma-separated broker list the first entry is used. The test is > 0, so a
				// string that begins with a comma is kept whole.
				if(_BrokerID.IndexOf(",") > 0)//如果是多券商, 則預設使用第1個.
				{
					selectval = _BrokerID.Split(',')[0];
				}
			}
			string LastBrokerID = "";
			// The broker last used by this investor wins, but only if it is non-empty and appears
			// in this row's list. Example: with BrokerID "A,B", a last broker of "B" selects "B"
			// and a last broker of "C" leaves "A".
			if(TradeAccount.dict_last_acc_broker.TryGetValue(_InventorID, out LastBrokerID))
			{
				List<string> lst = _BrokerID.Split(',').ToList();
				if(LastBrokerID != "" && lst.Contains(LastBrokerID) && isuse != "0")
				{
					selectval = LastBrokerID;
				}
			}
			_SelectBrokerID = selectval;
			#endregion

			// Uses the same code mapping as the SelectBrokerID setter, but writes fields so
			// nothing is notified before bindings attach.
			if(TradeAccount.dict_broker_NeedCert.ContainsKey(_SelectBrokerID))
			{
				if(TradeAccount.dict_broker_NeedCert[_SelectBrokerID] == "1")
				{
					this._NeedCert = NeedCertType.NeedPIN;
				}
				else if(TradeAccount.dict_broker_NeedCert[_SelectBrokerID] == "3")
				{
					this._NeedCert = NeedCertType.NeedPathPwd;
				}
				else
				{
					this._NeedCert = NeedCertType.None;
				}
			}
			else
			{
				this._NeedCert = NeedCertType.None;
			}

			if(TradeAccount.dict_broker_NeedLicenseKey.ContainsKey(_SelectBrokerID))
			{
				if(TradeAccount.dict_broker_NeedLicenseKey[_SelectBrokerID] == "1")
				{
					this._NeedAppID = true;
					this._NeedLicenseKey = false;
				}
				else if(TradeAccount.dict_broker_NeedLicenseKey[_SelectBrokerID] == "2")
				{
					this._NeedAppID = false;
					this._NeedLicenseKey = true;
				}
				else if(TradeAccount.dict_broker_NeedLicenseKey[_SelectBrokerID] == "3")
				{
					this._NeedAppID = true;
					this._NeedLicenseKey = true;
				}
				else
				{
					this._NeedAppID = false;
					this._NeedLicenseKey = false;
				}
			}
			else
			{
				this._NeedAppID = false;
				this._NeedLicenseKey = false;
			}

			// Here BrokerGroup is looked up from the pre-selected broker, not from the full
			// BrokerID list.
			_BrokerGroup = TradeAccount.GetBrokerGroup(_SelectBrokerID);
			UpdateInventorName();
		}

		public void UpdateInventorName()
		{
		}

		private string _AppID = "";
		private string _LicenseKey = "";

		private object _dataobj;
		/// <summary>
		/// The constructor points this at the instance itself; the setter stores without notifying.
		/// </summary>
		public object dataobj
		{
			get
			{
				return _dataobj;
			}
			set
			{
				_dataobj = value;
			}
		}
	}

	/// <summary>What a broker's certificate asks for (TradeAccount.dict_broker_NeedCert: "1" a PIN, "3" a key path and password).</summary>
	public enum NeedCertType { None, NeedPIN, NeedPathPwd }
}
