/*
 * Stands in for a widget inside an MDI window. It holds the real content element and its menu
 * context, together with a tab title, a saved setting string, new-tab arguments and the owning
 * window. Through ITempWidget the host stores and reads the setting string, and later pushes
 * either the new-tab arguments or the setting string into the real content. When no arguments were
 * given, SetNewTabParameterToContent can rebuild them from the JSON setting string through the
 * symbol info service on WidgetsContainerControl.self.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WidgetsContainer.Views;


namespace WidgetsContainer
{
    /// <summary>
    /// TempWidget.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TempWidget : System.Windows.Controls.UserControl, ITempWidget
    {
        /// <summary>
        /// Read from the module once, when each instance is created; a later change to the module's
        /// logger is not seen here.
        /// </summary>
        private readonly ICommonLogs CommonLogs = WidgetsContainerModule.CommonLogs;
        public TempWidget(FrameworkElement real_content, MenuContext real_menuContext)
        {
            InitializeComponent();
            this.RealContent = real_content;
            this.RealMenuContext = real_menuContext;
            
        }

        #region member variables
        private string _TabTitle;
        private string _settingString;
        private object _WidgetArgs;
        private FrameworkElement _RealContent;
        private MenuContext _RealMenuContext;
        /// <summary>
        /// The owning window, passed on as IMdiWindow; any object of another type arrives as null.
        /// </summary>
        public object MdiWindow;
        #endregion

        #region Properties
        public string TabTitle
        {
            get { return _TabTitle; }
            set { _TabTitle = value; }
        }
        public string SettingString
        {
            get { return _settingString; }
            set { _settingString = value; }
        }
        public object WidgetArgs
        {
            get { return _WidgetArgs; }
            set { _WidgetArgs = value; }
        }

        public FrameworkElement RealContent
        {
            get
            {
                return _RealContent;
            }

            set
            {
                _RealContent = value;
            }
        }
        public MenuContext RealMenuContext
        {
            get
            {
                return _RealMenuContext;
            }

            set
            {
                _RealMenuContext = value;
            }
        }
        #endregion

        /// <summary>
        /// Hands the stored setting string to the content if it is an IMasterWidget. It does
        /// nothing when no string is stored, and any exception raised by the content is discarded.
        /// </summary>
        void ITempWidget.SetSettingStringToContent()
        {
            if (SettingString == null) return;
            if (RealContent is IMasterWidget)
            {
                try
                {
                    (RealContent as IMasterWidget).SetSettingString(SettingString);
                }
                catch (Exception)
                {
                }
            }
        }

        void ITempWidget.SetSettingString(string setting)
        {
            this.SettingString = setting;
        }
        /// <summary>
        /// Returns an empty string rather than null when nothing is stored.
        /// </summary>
        string ITempWidget.GetSettingString()
        {
            if (SettingString == null) return "";
            return SettingString;
        }

        /// <summary>
        /// Prefers new-tab arguments: when both arguments and IAddNewTabWidget content exist, it
        /// refreshes any class type info, passes it on and returns without applying the setting
        /// string. Otherwise the setting string goes to IMasterWidget content.
        /// </summary>
        void ITempWidget.SetNewTabParameterToContent()
        {
            try
            {
                // These null checks only log; execution carries on.
                if(WidgetArgs == null)
                {
                    CommonLogs.Debug(this, "[SetNewTabParameterToContent] WidgetArgs is null");
                }
                if(RealContent == null)
                {
                    CommonLogs.Debug(this, "[SetNewTabParameterToContent] RealContent is null");
                }
                try
                {
                    // Arguments are rebuilt from the setting string only when none were supplied.
                    // The JSON object needs _SymbolType, _ExchangeInfoCode and _ClassTypeInfoCode,
                    // while _Type is optional. With all three plus "_Type": "A", the arguments
                    // become a tuple of the looked-up info and "A"; without _Type, or with it
                    // empty, they are just the info.
                    if (WidgetArgs == null && !string.IsNullOrEmpty(SettingString))
                    {
                        CommonLogs.Debug(this, "[SetNewTabParameterToContent] try to set WidgetArgs from SettingString " + SettingString);

                        // Text that is valid JSON but not an object gives null here, and the
                        // indexer below then throws; invalid JSON throws already. The inner catch
                        // logs either case, and the method goes on to the setting-string path.
                        var jinfo = JsonConvert.DeserializeObject(SettingString) as JObject;

                        if (jinfo["_SymbolType"] != null
                            && jinfo["_ExchangeInfoCode"] != null
                            && jinfo["_ClassTypeInfoCode"] != null)
                        {
                            var sub_type = "";
                            if (jinfo["_Type"] != null)
                            {
                                sub_type = jinfo["_Type"].ToString();
                            }
                            var symboltype = jinfo["_SymbolType"].ToString();
                            var exchange_code = jinfo["_ExchangeInfoCode"].ToString();
                            var classtype_code = jinfo["_ClassTypeInfoCode"].ToString();

                            if (WidgetsContainerControl.self._symbolInfoService != null)
                            {
                                var classtypeinfo = WidgetsContainerControl.self._symbolInfoService.GetClassTypeInfo(exchange_code, classtype_code, symboltype);
                                // A failed lookup leaves WidgetArgs null, so the setting string is
                                // used instead.
                                if (classtypeinfo != null)
                                {
                                    if (string.IsNullOrEmpty(sub_type))
                                    {
                                        WidgetArgs = classtypeinfo;

                                    }
                                    else
                                    {
                                        var t = Tuple.Create(classtypeinfo, sub_type);
                                        WidgetArgs = t;
                                    }
                                    CommonLogs.Debug(this, "[SetNewTabParameterToContent] try to set WidgetArgs from SettingString OK!!");

                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
                }





                if (WidgetArgs != null && RealContent != null)
                {
                    if (RealContent is IAddNewTabWidget)
                    {
                        if (RealContent is IAddNewTabWidget)
                        {
                            CommonLogs.Debug(this, "[SetNewTabParameterToContent] SetNewTabParameter");
                            // Each ClassTypeInfo is looked up again by exchange code, its own code
                            // and symbol type, so the content gets the service's current object;
                            // the casts read Code through ClassificationsGroupInfo.
                            if (WidgetArgs is ClassTypeInfo)
                            {
                                WidgetArgs = WidgetsContainerControl.self._symbolInfoService.GetClassTypeInfo(((ClassificationsGroupInfo)((ClassTypeInfo)WidgetArgs).ExchangeInfo).Code, ((ClassificationsGroupInfo)((ClassTypeInfo)WidgetArgs)).Code, ((ClassTypeInfo)WidgetArgs).SymbolType.ToString());
                            }
                            else if (WidgetArgs is List<ClassTypeInfo>)
                            {
                                // In a list, an entry the service cannot find is kept as it was,
                                // so the list keeps its length and order.
                                List<ClassTypeInfo> classTypeInfoslist = new List<ClassTypeInfo>();
                                foreach (var item in WidgetArgs as List<ClassTypeInfo>)
                                {
                                    var classtypeinfo = WidgetsContainerControl.self._symbolInfoService.GetClassTypeInfo(((ClassificationsGroupInfo)item.ExchangeInfo).Code, ((ClassificationsGroupInfo)item).Code, item.SymbolType.ToString());
                                    if (classtypeinfo != null)
                                    {
                                        classTypeInfoslist.Add(classtypeinfo);
                                    }
                                    else
                                    {
                                        classTypeInfoslist.Add(item);
                                    }
                                }
                                WidgetArgs = classTypeInfoslist;

                            }
                            else if (WidgetArgs is Tuple<ClassTypeInfo, string>)
                            {
                                // The tuple is rebuilt with the refreshed info and the same second
                                // item.
                                var t1 = WidgetArgs as Tuple<ClassTypeInfo, string>;
                                var classtypeinfo = WidgetsContainerControl.self._symbolInfoService.GetClassTypeInfo(((ClassificationsGroupInfo)t1.Item1.ExchangeInfo).Code, ((ClassificationsGroupInfo)t1.Item1).Code, t1.Item1.SymbolType.ToString());
                                WidgetArgs = Tuple.Create(classtypeinfo, t1.Item2);
                            }
                            (RealContent as IAddNewTabWidget).SetNewTabParameter(MdiWindow as IMdiWindow, WidgetArgs);
                        }
                        // Returning here means content that takes new-tab arguments never gets the
                        // setting string in the same call.
                        return;
                    }
                }

                // Reached when the arguments or the content are missing, or when the content does
                // not take new-tab arguments.
                if (SettingString == null) return;
                if (RealContent is IMasterWidget)
                {
                    CommonLogs.Debug(this, "[SetNewTabParameterToContent] SetSettingString " + SettingString );
                    try
                    {
                        (RealContent as IMasterWidget).SetSettingString(SettingString);


                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
            catch (Exception e)
            {
                CommonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
