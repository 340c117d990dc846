/*
 * Edits per-symbol, per-account contract circuit-break options for the spread strategy, keeps them
 * in INI files and sends them to the back end as JSON commands on the TRADE.SETDATA general
 * service. SpreadStrategySettingData is the binding source, and most of its setters call back
 * through the static self reference into SetToTCore. SetToTCore joins the seven values into a
 * colon-separated string, sends it, and writes it under the current broker-account section and
 * symbol key. LoadSetting reads that string back, falling back to the ALL section of the default
 * file, and raises isLoading so the setters it triggers send nothing. PreSendToTCore replays every
 * stored entry of both files on a background thread.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace APPManager.SystemManager
{
    public partial class SpreadStrategySetting : UserControl
    {
        /// <summary>
        /// Set by the most recently constructed instance. The data setters reach SetToTCore through
        /// it, so it must be set before any setting property changes, or those setters throw
        /// NullReferenceException.
        /// </summary>
        public static SpreadStrategySetting self;

        /// <summary>
        /// True while LoadSetting copies file values into settingData. SetToTCore returns early
        /// while it is set, so a load does not resend or rewrite each value as it is applied.
        /// </summary>
        private bool isLoading;

        private SpreadStrategySettingData settingData = new SpreadStrategySettingData();

        /// <summary>
        /// All four selections start as ALL. select_broker_acc names the INI section and
        /// select_symbol the key, while select_broker and select_acc go into the JSON sent to the
        /// back end.
        /// </summary>
        private string select_symbol = "ALL";
        private string select_broker_acc = "ALL";
        private string select_broker = "ALL";
        private string select_acc = "ALL";

        /// <summary>
        /// Fallback file, read only under its ALL section; no method here writes to it.
        /// </summary>
        private string file_default = Prop.AppRootPath + "SpreadStraetgySetting_default.ini";
        /// <summary>
        /// Per-account file: sections are broker-account names, keys are symbols, and values are
        /// the colon-separated string built in SetToTCore.
        /// </summary>
        private string file = Prop.AppRootPath + "SpreadStraetgySetting.ini";

        public SpreadStrategySetting()
        {
            InitializeComponent();

            self = this;

            // Makes settingData the binding source, so edits made through bindings run its
            // setters.
            this.DataContext = settingData;

            //text resource
            text_title.Text = Func.GetResource("SpreadStrategySetting.ContractBreakOption", "合约熔断选项").ToString();
            text_buy1.Text = Func.GetResource("SpreadStrategySetting.BuyText1", "当合约的买入委托价格达到熔断上限价格 减").ToString();
            text_buy2.Text = Func.GetResource("SpreadStrategySetting.BuyText2", "跳时，暂停策略，并跳出熔断警示").ToString();

            text_sell1.Text = Func.GetResource("SpreadStrategySetting.SellText1", "当合约的卖出委托价格达到熔断下限价格 加").ToString();
            text_sell2.Text = Func.GetResource("SpreadStrategySetting.SellText2", "跳时，暂停策略，并跳出熔断警示").ToString();

            text_whenBreak.Text = Func.GetResource("SpreadStrategySetting.WhenBreak", "当合约熔断时，价差策略的处理").ToString();
            radioBtn_breakAction1.Content = Func.GetResource("SpreadStrategySetting.BreakAction1", "暂停策略，允许人工撤销未成交委托单，并跳出熔断警示").ToString();
            radioBtn_breakAction2.Content = Func.GetResource("SpreadStrategySetting.BreakAction2", "终止策略，允许人工撤销未成交委托单，并跳出熔断警示").ToString();

            text_title2.Text = Func.GetResource("SpreadStrategySetting.LowValueContract", "低价值合约优化").ToString();

            text_onlyCalc1.Text = Func.GetResource("SpreadStrategySetting.OnlyCalc1", "当某一腿卖出合约的买一价低于").ToString();
            text_onlyCalc2.Text = Func.GetResource("SpreadStrategySetting.OnlyCalc2", "跳时，该合约只参与计算").ToString();
        }

        /// <summary>
        /// Finalizer: drops any message registrations held for this instance.
        /// </summary>
        ~SpreadStrategySetting()
        {
            Func.UnRegisterAllMessage(this);
        }

        /// <summary>
        /// Looks up the stored string for the current section and symbol and applies its fields to
        /// settingData. Any exception is swallowed.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                // Without a section and a key there is nothing to look up.
                if (string.IsNullOrEmpty(select_broker_acc) || string.IsNullOrEmpty(select_symbol)) return;

                Func.SystemLogger(Define.LogStatus.LOG_STATUS_FLOW, this, "[LoadSetting] start");
                // A global value of 0 turns the feature off; LoadSetting, SetToTCore and
                // PreSendToTCore all check the same flag.
                if (Func.GetAppGlobalPermanentData("EnableSpreadStrategySetting", "1") == "0")
                    return;

                isLoading = true;

                string setting = "";

                if (File.Exists(file))
                {
                    string[] sections = TCoreAPI.Util.ReadSections(file);
                    // The key is read only when the section exists, so a missing section falls
                    // through to the default file.
                    if (sections != null && sections.Contains(select_broker_acc))
                    {
                        setting = TCoreAPI.Util.ReadString(select_broker_acc, select_symbol, "", file);
                    }
                }

                // The default lookup uses the ALL section whatever account is selected. It also
                // applies when the per-account entry exists but is empty.
                if (string.IsNullOrEmpty(setting) && File.Exists(file_default))
                {
                    setting = TCoreAPI.Util.ReadString("ALL", select_symbol, "", file_default);
                }

                if (!string.IsNullOrEmpty(setting))
                {
                    // Fields are positional. For example, 1:2:0:1:0:1:3 means buy check on at 2
                    // ticks, sell check off at 1 tick, break action 0, and calculate-only on at 3
                    // ticks. Fields past index 6 are ignored, missing trailing fields leave
                    // current values, and a tick that fails to parse keeps the previous one.
                    string[] settings = setting.Split(':');
                    for (int index = 0; index < settings.Length; index++)
                    {
                        string s = settings[index];
                        switch (index)
                        {
                            case 0://是否启用买入
                                this.settingData.EnableBuy = s == "1" ? true : false;
                                break;
                            case 1://熔断前几跳暂停
                                if (int.TryParse(s, out int t2))
                                {
                                    this.settingData.BuyTick = t2;
                                }
                                break;
                            case 2://是否启用卖出
                                this.settingData.EnableSell = s == "1" ? true : false;
                                break;
                            case 3:
                                if (int.TryParse(s, out int t))
                                {
                                    this.settingData.SellTick = t;
                                }
                                break;
                            case 4://暂停策略，允许人工撤销未成交委托单，并跳出熔断警示
                                // Only 0 and 1 change the action; any other text leaves both flags
                                // as they were.
                                if (s == "0")
                                    this.settingData.BreakAction1 = true;
                                else if (s == "1")
                                    this.settingData.BreakAction2 = true;
                                break;
                            case 5://是否启用副腿买一之下只计算不下单
                                this.settingData.EnableOnlyCalc = s == "1" ? true : false;
                                break;
                            case 6://计算跳数
                                if (int.TryParse(s, out int t3))
                                {
                                    this.settingData.OnlyCalcTick = t3;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached after success and after a swallowed exception alike, so a failed load cannot
            // leave sends blocked.
            isLoading = false;
        }

        /// <summary>
        /// 将参数设置传给后台
        /// </summary>
        public void SetToTCore()
        {
            try
            {
                if (Func.GetAppGlobalPermanentData("EnableSpreadStrategySetting", "1") == "0")
                    return;

                // Suppresses the sends that setters trigger while LoadSetting applies stored
                // values.
                if (isLoading)
                    return;

                if (string.IsNullOrEmpty(select_broker) || string.IsNullOrEmpty(select_acc) || string.IsNullOrEmpty(select_symbol))
                    return;

                JObject setting = new JObject();
                setting["Cmd"] = "RongDuan";
                setting["BrokerID"] = select_broker;
                setting["Account"] = select_acc;
                setting["Symbol"] = select_symbol;

                // Same field order that LoadSetting parses. Only BreakAction2 is encoded, as 1 or
                // 0; BreakAction1 is not written.
                string Val = $"{(settingData.EnableBuy ? 1 : 0)}:{settingData.BuyTick}:{(settingData.EnableSell ? 1 : 0)}:{settingData.SellTick}:{(settingData.BreakAction2 ? 1 : 0)}:{(settingData.EnableOnlyCalc ? 1 : 0)}:{settingData.OnlyCalcTick}";
                setting["Value"] = Val;

                string setStr = setting.ToString(Formatting.None);
                // The send happens before the file write, so if the send throws, the exception is
                // logged and the value is not saved.
                MainContent.memberAPI.SetGeneralService("TRADE.SETDATA", setStr);
                TCoreAPI.Logger.Debug(this, $"[SetToTCore] SetGeneralService TRADE.SETDATA Val={setStr}");

                //除非指定定，否则写的话都默认存到ALL
                TCoreAPI.Util.WriteString(select_broker_acc, select_symbol, Val, file);
            }
            catch (Exception e)
            {
                TCoreAPI.Logger.Exception(this, e);
            }
        }

        public void Reload()
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// Sends a DataReady command with value 1 on the same service channel used for the
        /// settings.
        /// </summary>
        private void NotifyTCoreSpreadStrategySettingReady()
        {
            try
            {
                JObject setting = new JObject();
                setting["Cmd"] = "DataReady";
                setting["Value"] = "1";

                string setStr = setting.ToString(Formatting.None);
                MainContent.memberAPI.SetGeneralService("TRADE.SETDATA", setStr);
                TCoreAPI.Logger.Debug(this, $"[NotifyTCoreSpreadStrategySettingReady] SetGeneralService TRADE.SETDATA Val=" + setStr);
            }
            catch (Exception e)
            {
                TCoreAPI.Logger.Exception(this, e);
            }
        }

        /// <summary>
        /// 将参数设置传给后台
        /// </summary>
        public void PreSendToTCore()
        {
            if (Func.GetAppGlobalPermanentData("EnableSpreadStrategySetting", "1") == "0")
                return;

            TCoreAPI.Logger.Debug(this, $"[PreSendToTCore] start");

            // Runs the file reads and sends on a new thread so the caller does not wait. The
            // thread is started and never joined.
            Thread t1 = new Thread(() =>
            {
                try
                {
                    // The default file comes first, then the per-account file, so for the same
                    // section and symbol the per-account value is sent last. Inside the loop, file
                    // names the loop variable, not the field.
                    string[] files = new string[] { file_default, file };
                    foreach (string file in files)
                    {
                        if (File.Exists(file))
                        {
                            //===需要从ini文件把所有设定内容读出来，通知给后台
                            string[] sections = TCoreAPI.Util.ReadSections(file);
                            if (sections != null)
                            {
                                foreach (string section in sections)
                                {
                                    string broker_acc = section;
                                    string broker = "";
                                    string account = "";
                                    // Other sections are split at the first hyphen: for B1-A100,
                                    // broker is B1 and account is A100.
                                    if (broker_acc == "ALL")
                                    {
                                        broker = "ALL";
                                        account = "ALL";
                                    }
                                    else
                                    {
                                        broker = broker_acc.Split('-')[0];
                                        account = broker_acc.Replace(broker + "-", "");
                                    }

                                    string[] keys = TCoreAPI.Util.ReadKeys(section, file);
                                    if (keys != null)
                                    {
                                        foreach (string key in keys)
                                        {
                                            string setting = TCoreAPI.Util.ReadString(section, key, "", file);
                                            // Empty values are skipped. Stored strings are sent as
                                            // they are, without parsing.
                                            if (!string.IsNullOrEmpty(setting))
                                            {
                                                string symbol = key;

                                                JObject sendSetting = new JObject();
                                                sendSetting["Cmd"] = "RongDuan";
                                                sendSetting["BrokerID"] = broker;
                                                sendSetting["Account"] = account;
                                                sendSetting["Symbol"] = symbol;

                                                sendSetting["Value"] = setting;

                                                string setStr = sendSetting.ToString(Formatting.None);
                                                MainContent.memberAPI.SetGeneralService("TRADE.SETDATA", setStr);
                                                TCoreAPI.Logger.Debug(this, $"[PreSendToTCore] SetGeneralService TRADE.SETDATA Val=" + setStr);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure stops the rest of the replay and is only logged.
                    TCoreAPI.Logger.Exception(this, e);
                }
            });
            t1.Start();
        }

    }

    /// <summary>
    /// Each setter returns early on an unchanged value and raises PropertyChanged. All except
    /// BreakAction1 and dataobj then push the whole set to the back end through
    /// SpreadStrategySetting.self.
    /// </summary>
    public class SpreadStrategySettingData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        bool _EnableBuy;
        public bool EnableBuy
        {
            set { if (this._EnableBuy == value) return; this._EnableBuy = value; this.Notify("EnableBuy"); SpreadStrategySetting.self.SetToTCore(); }
            get { return this._EnableBuy; }
        }

        bool _EnableSell;
        public bool EnableSell
        {
            set { if (this._EnableSell == value) return; this._EnableSell = value; this.Notify("EnableSell"); SpreadStrategySetting.self.SetToTCore(); }
            get { return this._EnableSell; }
        }

        /// <summary>
        /// Tick counts default to 1 until a stored value replaces them.
        /// </summary>
        int _BuyTick = 1;
        public int BuyTick
        {
            set { if (this._BuyTick == value) return; this._BuyTick = value; this.Notify("BuyTick"); SpreadStrategySetting.self.SetToTCore(); }
            get { return this._BuyTick; }
        }


        int _SellTick = 1;
        public int SellTick
        {
            set { if (this._SellTick == value) return; this._SellTick = value; this.Notify("SellTick"); SpreadStrategySetting.self.SetToTCore(); }
            get { return this._SellTick; }
        }

        /// <summary>
        /// Starts true and only notifies, since the outbound value carries BreakAction2 alone.
        /// </summary>
        bool _BreakAction1 = true;
        public bool BreakAction1
        {
            set { if (this._BreakAction1 == value) return; this._BreakAction1 = value; this.Notify("BreakAction1"); }
            get { return this._BreakAction1; }
        }

        bool _BreakAction2;
        public bool BreakAction2
        {
            set { if (this._BreakAction2 == value) return; this._BreakAction2 = value; this.Notify("BreakAction2"); SpreadStrategySetting.self.SetToTCore(); }
            get { return this._BreakAction2; }
        }

        bool _EnableOnlyCalc;
        public bool EnableOnlyCalc
        {
            set { if (this._EnableOnlyCalc == value) return; this._EnableOnlyCalc = value; this.Notify("EnableOnlyCalc"); SpreadStrategySetting.self.SetToTCore(); }
            get { return this._EnableOnlyCalc; }
        }

        int _OnlyCalcTick = 1;
        public int OnlyCalcTick
        {
            set { if (this._OnlyCalcTick == value) return; this._OnlyCalcTick = value; this.Notify("OnlyCalcTick"); SpreadStrategySetting.self.SetToTCore(); }
            get { return this._OnlyCalcTick; }
        }


        /// <summary>
        /// Set to the instance itself in the constructor; its setter neither notifies nor sends.
        /// </summary>
        object _dataobj;
        public object dataobj
        {
            set { this._dataobj = value; }
            get { return this._dataobj; }
        }


        public SpreadStrategySettingData()
        {
            this._dataobj = this;
        }

    }
}
