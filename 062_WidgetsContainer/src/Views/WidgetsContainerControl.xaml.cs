/*
 * Handles event-platform notifications for a control that hosts widgets inside MDI child windows.
 * It opens a product selector dialog, opens a blank page, highlights the opened-widget entries
 * that match the focused child, resolves new widgets, and forgets widgets when they or their child
 * window close. Each handler unwraps an EventPlatformArgs, returns quietly when the payload has
 * the wrong shape, does its UI work through the Dispatcher, and logs any exception through
 * CommonLogs instead of letting it escape. Opened widgets are tracked in the static
 * dict_RegionTypeView under a key made of a region type name followed by a startup parameter, and
 * a child window's startup parameter is looked up in the static dict_StartUpParam by the child's
 * title. The resolve handler adds to these lists and the close handlers remove from them, so both
 * sides must build the key the same way, and each change is followed by a refresh through
 * UpdateOpenedWidgetItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using WPF.MDI;
using Newtonsoft.Json;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Puzzle.Predefine.Interfaces.Menu;
using Prism.Regions;
using System.Windows.Markup;
using Puzzle.Interfaces;
using Newtonsoft.Json.Linq;
using System.Windows.Automation.Peers;
using System.Windows.Interop;
using System.Management;
using System.Xml.Linq;

using System.Diagnostics.Tracing;
using TCoreAPI;


using Prism.Mvvm;
using I4Framework;

namespace WidgetsContainer.Views {
    public partial class WidgetsContainerControl : UserControl {

        #region Event handler

        /// <summary>
        /// 處理「需要開啟選擇商品視窗」事件通知
        /// </summary>
        /// <param name="obj"></param>
        private void OnShowProductSelectorWindow(object obj) {

            // Dispatcher.Invoke is synchronous and ShowDialog blocks until the selector closes, so
            // the thread that raised the event waits for the whole lifetime of the dialog.
            this.Dispatcher.Invoke(() => {
                try {
                    EventPlatformArgs p = obj as EventPlatformArgs;
                    // Payloads that are not EventPlatformArgs are ignored without logging.
                    if (p == null) return;

                    // Four payload shapes are accepted. The first item is either a list of symbol
                    // type names or a single name, and an optional sixth bool sets the
                    // event-monitor flag, which is false otherwise. The shapes are distinct
                    // generic types, so at most one branch matches, and any other shape shows
                    // nothing.
                    if (p.Args is Tuple<List<string>, string, string, int, List<string>>) {
                        List<string> symbolType = new List<string>();
                        string subKey = "", defaultSymbol = "";
                        int timeFrame = 0;
                        List<string> filterSCExchangeNo = null;
                        var tuple = p.Args as Tuple<List<string>, string, string, int, List<string>>;
                        // ToList makes a new list, so the mapping below works on its own copy of
                        // the caller's names.
                        symbolType = tuple.Item1.ToList();
                        subKey = tuple.Item2;
                        defaultSymbol = tuple.Item3;
                        timeFrame = tuple.Item4;
                        filterSCExchangeNo = tuple.Item5;

                        bool isEventMonitor = false;
                        List<Puzzle.Predefine.Domains.Services.Quote.SymbolType> symbolTypeList = new List<Puzzle.Predefine.Domains.Services.Quote.SymbolType>();
                        // Names are compared exactly, with case, against the enum member names.
                        // Any name other than StockOption, StockFutures or Futures is dropped, so
                        // the list can end up empty. Example: ["Futures", "Stock"] gives
                        // [Futures].
                        foreach (var type in symbolType) {
                            if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockOption.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockOption);
                            } else if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockFutures.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockFutures);
                            } else if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures);
                            }
                        }
                        // The event's Guid and the tuple values go to the selector together with
                        // the shared symbol platform and symbol info service. The dialog is owned
                        // by, and centered on, the window that hosts this control.
                        var productSelectorWindow = new ProductSelectorWindow(this.selectSymbolPlatform, this._symbolInfoService, p.Guid, timeFrame, subKey, defaultSymbol, symbolTypeList, filterSCExchangeNo, isEventMonitor) {
                            Owner = Window.GetWindow(this),
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        // Modal: the rest of this Dispatcher callback, and the caller waiting on
                        // it, resume only after the dialog closes.
                        productSelectorWindow.ShowDialog();

                    } else if (p.Args is Tuple<string, string, string, int, List<string>>) {
                        List<string> symbolType = new List<string>();
                        string subKey = "", defaultSymbol = "";
                        int timeFrame = 0;
                        List<string> filterSCExchangeNo = null;
                        var tuple = p.Args as Tuple<string, string, string, int, List<string>>;
                        // The single-name form is wrapped in a one-element list so the same
                        // mapping loop applies. Example: ("StockOption", ...) gives [StockOption].
                        symbolType.Add(tuple.Item1);
                        subKey = tuple.Item2;
                        defaultSymbol = tuple.Item3;
                        timeFrame = tuple.Item4;
                        filterSCExchangeNo = tuple.Item5;

                        bool isEventMonitor = false;
                        List<Puzzle.Predefine.Domains.Services.Quote.SymbolType> symbolTypeList = new List<Puzzle.Predefine.Domains.Services.Quote.SymbolType>();
                        foreach (var type in symbolType) {
                            if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockOption.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockOption);
                            } else if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockFutures.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockFutures);
                            } else if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures);
                            }
                        }
                        var productSelectorWindow = new ProductSelectorWindow(this.selectSymbolPlatform, this._symbolInfoService, p.Guid, timeFrame, subKey, defaultSymbol, symbolTypeList, filterSCExchangeNo, isEventMonitor) {
                            Owner = Window.GetWindow(this),
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        productSelectorWindow.ShowDialog();

                    } else if (p.Args is Tuple<List<string>, string, string, int, List<string>, bool>) {
                        List<string> symbolType = new List<string>();
                        string subKey = "", defaultSymbol = "";
                        int timeFrame = 0;
                        List<string> filterSCExchangeNo = null;
                        var tuple = p.Args as Tuple<List<string>, string, string, int, List<string>, bool>;
                        symbolType = tuple.Item1.ToList();
                        subKey = tuple.Item2;
                        defaultSymbol = tuple.Item3;
                        timeFrame = tuple.Item4;
                        filterSCExchangeNo = tuple.Item5;
                        // Only the six-item shapes carry the event-monitor flag; the five-item
                        // shapes always pass false.
                        bool isEventMonitor = tuple.Item6;

                        List<Puzzle.Predefine.Domains.Services.Quote.SymbolType> symbolTypeList = new List<Puzzle.Predefine.Domains.Services.Quote.SymbolType>();
                        foreach (var type in symbolType) {
                            if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockOption.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockOption);
                            } else if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockFutures.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockFutures);
                            } else if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures);
                            }
                        }
                        var productSelectorWindow = new ProductSelectorWindow(this.selectSymbolPlatform, this._symbolInfoService, p.Guid, timeFrame, subKey, defaultSymbol, symbolTypeList, filterSCExchangeNo, isEventMonitor) {
                            Owner = Window.GetWindow(this),
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        productSelectorWindow.ShowDialog();

                    } else if (p.Args is Tuple<string, string, string, int, List<string>, bool>) {
                        List<string> symbolType = new List<string>();
                        string subKey = "", defaultSymbol = "";
                        int timeFrame = 0;
                        List<string> filterSCExchangeNo = null;
                        var tuple = p.Args as Tuple<string, string, string, int, List<string>, bool>;
                        // As in the five-item single-name shape, the lone name becomes a
                        // one-element list before mapping.
                        symbolType.Add(tuple.Item1);
                        subKey = tuple.Item2;
                        defaultSymbol = tuple.Item3;
                        timeFrame = tuple.Item4;
                        filterSCExchangeNo = tuple.Item5;
                        bool isEventMonitor = tuple.Item6;

                        List<Puzzle.Predefine.Domains.Services.Quote.SymbolType> symbolTypeList = new List<Puzzle.Predefine.Domains.Services.Quote.SymbolType>();
                        foreach (var type in symbolType) {
                            if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockOption.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockOption);
                            } else if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockFutures.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.StockFutures);
                            } else if (type == Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures.ToString()) {
                                symbolTypeList.Add(Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures);
                            }
                        }
                        var productSelectorWindow = new ProductSelectorWindow(this.selectSymbolPlatform, this._symbolInfoService, p.Guid, timeFrame, subKey, defaultSymbol, symbolTypeList, filterSCExchangeNo, isEventMonitor) {
                            Owner = Window.GetWindow(this),
                            WindowStartupLocation = WindowStartupLocation.CenterOwner
                        };
                        productSelectorWindow.ShowDialog();
                    }

                } catch (Exception ex) {
                    // A failure while unpacking or showing the dialog is logged, and nothing else
                    // is shown.
                    CommonLogs.Error(this, ex);
                }
            });
        }

        #region OnOpenPage : 開啟預設 page

        /// <summary>
        /// 開啟預設 page
        /// </summary>
        /// <param name="obj"></param>
        private void OnOpenPage(object obj) {

            this.Dispatcher.Invoke(() => {
                try {
                    // cnt is only ever 0 or 1, because the loop stops at the first child whose
                    // IsPrepare is false.
                    int cnt = 0;
                    foreach (var child in this.PART_MdiContainer.Children) {
                        if (!child.IsPrepare) {
                            cnt++;
                            break;
                        }
                    }

                    // A blank page opens only when the container has no children or every child
                    // still has IsPrepare set. A single child with IsPrepare false means nothing
                    // is opened.
                    if (cnt == 0) {
                        this.OpenPage("", false);//開啟空白的page
                    }
                } catch (Exception ex) {
                    CommonLogs.Error(this, ex);
                }
            });
        }

        #endregion

        #region OnSetMdiChildFocus : 將MdiChild 移到最上層

        /// <summary>
        /// 將MdiChild 移到最上層
        /// </summary>
        /// <param name="obj"></param>
        private void OnSetMdiChildFocus(object obj) {

            // Unlike the other handlers, the checks here run on the calling thread, and only the
            // panel update is dispatched.
            try {
                EventPlatformArgs p = obj as EventPlatformArgs;
                if (p == null) return;

                var c = p.Args;
                var mdiChild = c as MdiChild;

                if (mdiChild != null) {

                    // focus_mdichild_hashcode remembers the last focused child. A different child
                    // triggers a full rematch, while focusing the same child again rematches only
                    // when it has a RegionTypeGroup. The field is updated on the calling thread
                    // before the dispatch.
                    if (mdiChild.GetHashCode() != this.focus_mdichild_hashcode) {
                        this.focus_mdichild_hashcode = mdiChild.GetHashCode();

                        this.Dispatcher.Invoke(new Action(() => {
                            try {

                                #region 如果MdiChild 有 開啟的Widget的話，將Opened 的 Widget 特別註明


                                string MdiChildTitle = "";
                                MdiChildTitle = mdiChild.Title;

                                string StartUpParam = "";
                                // The startup parameter is found by the child's title. An empty or
                                // unknown title leaves it empty, and an empty parameter matches
                                // only entries whose StartUpParam is also empty.
                                if (!string.IsNullOrEmpty(MdiChildTitle) && WidgetsContainerControl.dict_StartUpParam.ContainsKey(MdiChildTitle)) {
                                    StartUpParam = WidgetsContainerControl.dict_StartUpParam[MdiChildTitle];
                                }

                                // Each OpenedWidgetItem in the panel is shown or hidden against
                                // the focused child; other kinds of panel children are ignored.
                                foreach (var item in this.stackPanel_opendWidget.Children) {
                                    OpenedWidgetItem openedWidgetItem = item as OpenedWidgetItem;

                                    if (openedWidgetItem != null) {

                                        // A child with no selected region type defaults to the
                                        // first entry of its RegionTypeList. If that list is null
                                        // or empty, SelectedRegionType stays null and no entry's
                                        // highlight changes.
                                        if (mdiChild.SelectedRegionType == null) {
                                            if (mdiChild.RegionTypeList != null && mdiChild.RegionTypeList.Count > 0) {
                                                mdiChild.SelectedRegionType = mdiChild.RegionTypeList[0];
                                            }
                                        }

                                        if (mdiChild.SelectedRegionType != null) {

                                            //無title判斷
                                            if (string.IsNullOrEmpty(openedWidgetItem.widget_title)) {
                                                if (openedWidgetItem.RegionType == mdiChild.SelectedRegionType.ToString() && openedWidgetItem.StartUpParam == StartUpParam) {
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Visible;
                                                } else {
                                                    // Hidden, unlike Collapsed, keeps the border's
                                                    // layout space, so toggling the highlight does not
                                                    // resize the entry.
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Hidden;
                                                }
                                            } else {//有title判斷
                                                    if (openedWidgetItem.RegionType == mdiChild.SelectedRegionType.ToString() && openedWidgetItem.StartUpParam == StartUpParam && openedWidgetItem.widget_title == mdiChild.Title) {
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Visible;
                                                } else {
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Hidden;
                                                }
                                            }
                                        }
                                    }
                                }
                                #endregion
                            } catch (Exception ex) {
                                CommonLogs.Error(this, ex);
                            }
                        }));
                    } else {
                        // For a repeated focus of the same child, the panel is refreshed only when
                        // RegionTypeGroup is set. This branch compares region type and title but
                        // not the startup parameter.
                        if (!String.IsNullOrEmpty(mdiChild.RegionTypeGroup)) {
                            this.Dispatcher.Invoke(new Action(() => {
                                try {

                                    #region 如果MdiChild 有 開啟的Widget的話，將Opened 的 Widget 特別註明

                                    // The same per-entry matching as above, minus the startup
                                    // parameter test.
                                    foreach (var item in this.stackPanel_opendWidget.Children) {
                                        OpenedWidgetItem openedWidgetItem = item as OpenedWidgetItem;
                                        if (openedWidgetItem != null) {
                                            if (mdiChild.SelectedRegionType == null) {
                                                mdiChild.SelectedRegionType = mdiChild.RegionTypeList[0];
                                            }

                                            //無title判斷
                                            if (string.IsNullOrEmpty(openedWidgetItem.widget_title)) {
                                                if (openedWidgetItem.RegionType == mdiChild.SelectedRegionType.ToString()) {
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Visible;
                                                } else {
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Hidden;
                                                }
                                            } else {//有title判斷
                                                if (openedWidgetItem.RegionType == mdiChild.SelectedRegionType.ToString() && openedWidgetItem.widget_title == mdiChild.Title) {
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Visible;
                                                } else {
                                                    openedWidgetItem.border_highlight.Visibility = Visibility.Hidden;
                                                }
                                            }
                                        }
                                    }

                                    #endregion
                                } catch (Exception ex) {
                                    CommonLogs.Error(this, ex);
                                }
                            }));
                        }
                    }
                }
            } catch (Exception e) {
                CommonLogs.Error(this, e);
            }
        }

        #endregion

        #region OnCloseWidget : 關閉單一個 Widget

        /// <summary>
        /// 關閉單一個 Widget
        /// </summary>
        /// <param name="obj"></param>
        private void OnCloseWidget(object obj) {

            // Runs on the calling thread. The tracked lists are changed here, and only the panel
            // refresh is posted to the UI thread.
            try {
                EventPlatformArgs p = obj as EventPlatformArgs;
                if (p == null) return;

                // Expected keys are "RegionType", "FrameworkElement", "WidgetTitle" and
                // "MdiChildTitle". A missing or null value leaves an empty string or a null
                // element.
                var dicRule = p.Args as Dictionary<string, object>;
                if (dicRule != null) {
                    string RegionType = "";
                    FrameworkElement content = null;
                    string WidgetTitle = "";
                    string MdiChildTitle = "";

                    if (dicRule.ContainsKey("RegionType") && dicRule["RegionType"] != null) {

                        RegionType = dicRule["RegionType"].ToString();
                    }

                    if (dicRule.ContainsKey("FrameworkElement")) {

                        content = dicRule["FrameworkElement"] as FrameworkElement;
                    }

                    if (dicRule.ContainsKey("WidgetTitle") && dicRule["WidgetTitle"] != null) {

                        WidgetTitle = dicRule["WidgetTitle"].ToString();
                    }

                    if (dicRule.ContainsKey("MdiChildTitle") && dicRule["MdiChildTitle"] != null) {

                        MdiChildTitle = dicRule["MdiChildTitle"].ToString();
                    }

                    string StartUpParam = "";
                    // The closed widget's child title selects the startup parameter. When the
                    // title is unknown or maps to null, the parameter stays empty.
                    if (WidgetsContainerControl.dict_StartUpParam.ContainsKey(MdiChildTitle) && WidgetsContainerControl.dict_StartUpParam[MdiChildTitle] != null) {
                        StartUpParam = WidgetsContainerControl.dict_StartUpParam[MdiChildTitle];
                    }
                    // Nothing is removed or refreshed unless both a region type and an element
                    // were supplied.
                    if (!string.IsNullOrEmpty(RegionType) && content != null) {

                        // The key is RegionType followed by StartUpParam: "Quote" and "2" give
                        // "Quote2", and with no parameter the key is just "Quote". It must match
                        // the key OnResolveWidget used when adding.
                        if (WidgetsContainerControl.dict_RegionTypeView[RegionType + StartUpParam].Contains(content)) {
                            WidgetsContainerControl.dict_RegionTypeView[RegionType + StartUpParam].Remove(content);


                        } else {
                            // OnResolveWidget tracks the resolved element, not its TempWidget
                            // wrapper. So when the closed content is a wrapper, its RealContent is
                            // removed instead.
                            TempWidget tempWidget = content as TempWidget;
                            if (tempWidget != null && WidgetsContainerControl.dict_RegionTypeView[RegionType + StartUpParam].Contains(tempWidget.RealContent)) {
                                WidgetsContainerControl.dict_RegionTypeView[RegionType + StartUpParam].Remove(tempWidget.RealContent);
                            }
                        }

                        // BeginInvoke queues the refresh and returns at once. The refresh receives
                        // the child title, the region type, a null element and the widget title.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {

                            UpdateOpenedWidgetItem(MdiChildTitle, RegionType, null, WidgetTitle);
                        }));

                    }
                }
            } catch (Exception ex) {
                CommonLogs.Error(this, ex);
            }
        }

        #endregion

        #region OnCloseMdiChild : 關閉MdiChild

        /// <summary>
        /// 關閉MdiChild
        /// </summary>
        /// <param name="obj"></param>
        private void OnCloseMdiChild(object obj) {

            try {
                EventPlatformArgs p = obj as EventPlatformArgs;
                if (p == null) return;

                var c = p.Args;
                var mdiChild = c as MdiChild;
                if (mdiChild != null) {
                    // The Closing handler attached when the child was built is removed first, so
                    // MdiChild_Closing no longer runs for this child.
                    mdiChild.Closing -= MdiChild_Closing;

                    this.Dispatcher.Invoke(new Action(() => {
                        try {
                            string MdiChildTitle = mdiChild.Title;
                            string StartUpParam = "";
                            // As in the focus handler, the child's title selects the startup
                            // parameter, and an unknown title leaves it empty.
                            if (WidgetsContainerControl.dict_StartUpParam.ContainsKey(MdiChildTitle)) {
                                StartUpParam = WidgetsContainerControl.dict_StartUpParam[MdiChildTitle];
                            }

                            var ItemDataCount = mdiChild.ItemsSource.Count;
                            // The child's Tag is read as the list of MenuContexts it holds. Each
                            // region type in that list is combined with the startup parameter to
                            // pick the tracked list to clean.
                            var widgetLst = mdiChild.Tag as List<MenuContext>;
                            foreach (var menu in widgetLst) {
                                var RegionType = menu.RegionType.ToString();
                                // Every content item of the child is tried against every region
                                // type's list, so removal does not depend on which menu a widget
                                // came from. Items that are not in a list are left alone, and
                                // TempWidget wrappers are unwrapped to RealContent as in
                                // OnCloseWidget.
                                foreach (var widget in mdiChild.ItemsSource) {

                                    if (WidgetsContainerControl.dict_RegionTypeView[RegionType + StartUpParam].Contains(widget as FrameworkElement)) {
                                        WidgetsContainerControl.dict_RegionTypeView[RegionType + StartUpParam].Remove(widget as FrameworkElement);


                                    } else {
                                        TempWidget tempWidget = widget as TempWidget;
                                        if (tempWidget != null && WidgetsContainerControl.dict_RegionTypeView[RegionType + StartUpParam].Contains(tempWidget.RealContent)) {
                                            WidgetsContainerControl.dict_RegionTypeView[RegionType + StartUpParam].Remove(tempWidget.RealContent);
                                        }
                                    }
                                }

                                // The panel is refreshed once per region type, after that type's
                                // list has been cleaned.
                                UpdateOpenedWidgetItem(MdiChildTitle, RegionType, null);
                            }
                        } catch (Exception ex) {
                            CommonLogs.Error(this, ex);
                        }
                    }));
                }
            } catch (Exception ex) {
                CommonLogs.Error(this, ex);
            }
        }

        #endregion

        #region OnResolveWidget : 開啟Widget

        /// <summary>
        /// 開啟Widget
        /// </summary>
        /// <param name="obj"></param>
        private void OnResolveWidget(object obj) {

            try {
                var eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs == null) return;

                var p = eventPlatformArgs.Args;
                var data = p as ResolveWidgetData;

                if (data != null) {

                    this.Dispatcher.Invoke(new Action(() => {
                        try {
                            // A startup parameter recorded from the clicked menu item takes
                            // priority. The one in the event data is used only when that is null
                            // or empty.
                            string StartUpParam = click_menuItem_startUpParam;
                            if (string.IsNullOrEmpty(click_menuItem_startUpParam) == true) {
                                StartUpParam = data.StartUpParam;
                            }
                            // AddType 0 hands the widget to an existing MDI window through the
                            // add-widget event. AddType 1 builds a new MdiChild here. Any other
                            // value does nothing.
                            if (data.AddType == 0) {

                                // Start time for the resolve-duration text that CalcTimeSpent
                                // appends to the log line.
                                DateTime resolveStartTime = System.DateTime.Now;
                                CommonLogs.Debug(this, "[OnResolveWidget] Resolve start " + data.MenuContext.RegionType);
                                //開啟Widget
                                FrameworkElement fmElement = WidgetsContainerModule.ContainerProvider.Resolve(data.MenuContext.RegionType) as FrameworkElement;
                                if (fmElement != null) {

                                    CommonLogs.Debug(this, "[OnResolveWidget] Resolve end " + data.MenuContext.RegionType + " HashCode=" + fmElement.GetHashCode().ToString() + CalcTimeSpent(resolveStartTime));

                                    // The startup parameter is also recorded under the element's
                                    // hash code, replacing any earlier entry with the same hash.
                                    dict_hashCode_startUpParam[fmElement.GetHashCode()] = StartUpParam;
                                    Common.SetRenderModeSoftwareOnly(fmElement);
                                    SendProfileData(1, data.MenuContext.ControlName, fmElement.GetHashCode(),
                                        "");
                                } else {
                                    CommonLogs.Debug(this, "[OnResolveWidget] Resolve end " + data.MenuContext.RegionType + " --> NULL");
                                }

                                if (fmElement != null) {
                                    // Title fallback when the element has no Tag text: the event's
                                    // TabTitle, then a title stored for region type plus startup
                                    // parameter, then one for the region type alone, then the
                                    // menu's WindowTitle. Example: region "Quote" and parameter
                                    // "2", with no TabTitle and only a "Quote" entry stored, gives
                                    // that entry's title.
                                    if (fmElement.Tag == null || string.IsNullOrEmpty(fmElement.Tag.ToString())) {
                                        if (!string.IsNullOrEmpty(data.TabTitle)) {
                                            fmElement.Tag = data.TabTitle;
                                        } else if (WidgetsContainerControl.dict_regionType_title.ContainsKey(data.MenuContext.RegionType.ToString() + StartUpParam)) {
                                            fmElement.Tag = WidgetsContainerControl.dict_regionType_title[data.MenuContext.RegionType.ToString() + StartUpParam];
                                        } else if (WidgetsContainerControl.dict_regionType_title.ContainsKey(data.MenuContext.RegionType.ToString())) {
                                            fmElement.Tag = WidgetsContainerControl.dict_regionType_title[data.MenuContext.RegionType.ToString()];
                                        } else {
                                            fmElement.Tag = data.MenuContext.WindowTitle;
                                        }
                                    }

                                    // The add request starts with the real element and the
                                    // selection flag. The element is swapped for a wrapper below
                                    // when the new tab is not selected.
                                    AddWidgetData addWidgetData = new AddWidgetData() { Widget = fmElement, Guid = data.Guid, MenuContext = data.MenuContext, };
                                    addWidgetData.NeedSelectAfterAdd = data.IsSelect;

                                    TempWidget tempWidget = null;
                                    // When the new tab is not to be selected, the element is
                                    // wrapped in a TempWidget carrying its title, the sender
                                    // window and the widget arguments, and the wrapper is
                                    // published. When it is selected, the element receives its
                                    // new-tab parameters directly if it implements
                                    // IAddNewTabWidget.
                                    if (!data.IsSelect) {

                                        tempWidget = new TempWidget(fmElement, data.MenuContext);
                                        tempWidget.Tag = fmElement.Tag;
                                        if (!string.IsNullOrEmpty(data.TabTitle)) {
                                            tempWidget.Tag = data.TabTitle;
                                        }
                                        tempWidget.TabTitle = tempWidget.Tag.ToString();
                                        tempWidget.MdiWindow = eventPlatformArgs.Sender;
                                        tempWidget.WidgetArgs = data.WidgetArgs;
                                        addWidgetData.Widget = tempWidget;

                                    } else {
                                        // WidgetArgs is preferred. Without it, the whole resolve
                                        // data object is passed as the parameter.
                                        IAddNewTabWidget iChildWidget = fmElement as IAddNewTabWidget;
                                        if (iChildWidget != null) {
                                            if (data.WidgetArgs != null) {
                                                iChildWidget.SetNewTabParameter(eventPlatformArgs.Sender as IMdiWindow, data.WidgetArgs);
                                            } else if (data != null) {
                                                iChildWidget.SetNewTabParameter(eventPlatformArgs.Sender as IMdiWindow, data);
                                            }
                                        }
                                    }

                                    // The add request keeps the Guid of the resolve request, so
                                    // subscribers see the same identifier.
                                    EventPlatformArgs eventPlatformArgs2 = new EventPlatformArgs(this, data.Guid) { Args = addWidgetData };
                                    this.addWidgetToMdiEventPlatform.Publish(eventPlatformArgs2);

                                    //加入到前面的List控管
                                    string type = data.MenuContext.RegionType.ToString();
                                    // The real element is tracked, never the wrapper; the close
                                    // handlers rely on this when they unwrap
                                    // TempWidget.RealContent.
                                    WidgetsContainerControl.dict_RegionTypeView[type + StartUpParam].Add(fmElement);
                                    // Detached widgets get no opened-widget entry. The entry holds
                                    // the wrapper when one was made, so it refers to the object
                                    // the MDI window received.
                                    if (!data.IsDetach) {
                                        if (tempWidget == null) {
                                            UpdateOpenedWidgetItem(this.click_menuItem_title, type, fmElement);
                                        } else {
                                            UpdateOpenedWidgetItem(this.click_menuItem_title, type, tempWidget);
                                        }
                                    }


                                }
                            } else if (data.AddType == 1) {
                                //開啟一個新的MdiContainer
                                //開啟Widget
                                FrameworkElement fmElement = WidgetsContainerModule.ContainerProvider.Resolve(data.MenuContext.RegionType) as FrameworkElement;
                                dict_hashCode_startUpParam[fmElement.GetHashCode()] = StartUpParam;
                                SendProfileData(1, data.MenuContext.ControlName, fmElement.GetHashCode(),
                                    "");
                                // The new child takes the isChildWindow flag and gets Closing and
                                // Loaded handlers. OnCloseMdiChild later removes the Closing
                                // handler.
                                MdiChild mdiChild = new MdiChild();
                                mdiChild.IsChildWindow = isChildWindow;
                                mdiChild.Closing += MdiChild_Closing;
                                mdiChild.Loaded += MdiChild_Loaded;

                                List<MenuContext> menuContexts = new List<MenuContext>();
                                menuContexts.Add(data.MenuContext);

                                // The child is configured from a one-item MenuContext list holding
                                // only this widget's menu, together with the chosen startup
                                // parameter.
                                SetMdiChildProperty(mdiChild, menuContexts, StartUpParam, true, false);
                                var scale = Common.GetScreenScale();

                                if (data.MenuContext.MinWidth > 0) {
                                    mdiChild.MinWidth = data.MenuContext.MinWidth;
                                }
                                if (data.MenuContext.MinHeight > 0) {
                                    mdiChild.MinHeight = data.MenuContext.MinHeight;
                                }
                                mdiChild.MinWidth = 100;
                                mdiChild.MinHeight = 100;

                                // The child is added to the container before its content is added.
                                this.PART_MdiContainer.Children.Add(mdiChild);
                                // This path uses the stored region titles only, and only when Tag
                                // is null. TabTitle and WindowTitle are not consulted here.
                                if (fmElement.Tag == null) {
                                    if (WidgetsContainerControl.dict_regionType_title.ContainsKey(data.MenuContext.RegionType.ToString() + StartUpParam)) {
                                        fmElement.Tag = WidgetsContainerControl.dict_regionType_title[data.MenuContext.RegionType.ToString() + StartUpParam];
                                    } else if (WidgetsContainerControl.dict_regionType_title.ContainsKey(data.MenuContext.RegionType.ToString())) {
                                        fmElement.Tag = WidgetsContainerControl.dict_regionType_title[data.MenuContext.RegionType.ToString()];
                                    }
                                }
                                // The resolved element becomes the child's content directly, with
                                // no TempWidget wrapper on this path.
                                mdiChild.AddContent(fmElement, data.MenuContext);

                                // As on the AddType 0 path, new-tab parameters prefer WidgetArgs
                                // over the whole resolve data object.
                                IAddNewTabWidget iChildWidget = fmElement as IAddNewTabWidget;
                                if (iChildWidget != null) {
                                    if (data.WidgetArgs != null) {
                                        iChildWidget.SetNewTabParameter(eventPlatformArgs.Sender as IMdiWindow, data.WidgetArgs);
                                    } else if (data != null) {
                                        iChildWidget.SetNewTabParameter(eventPlatformArgs.Sender as IMdiWindow, data);
                                    }

                                }

                                //加入到前面的List控管
                                if (!WidgetsContainerControl.dict_RegionTypeView[data.MenuContext.RegionType.ToString() + StartUpParam].Contains(fmElement)) {
                                    WidgetsContainerControl.dict_RegionTypeView[data.MenuContext.RegionType.ToString() + StartUpParam].Add(fmElement);
                                }

                                if (!data.IsDetach) {
                                    UpdateOpenedWidgetItem(this.click_menuItem_title, data.MenuContext.RegionType.ToString(), fmElement);
                                }

                                // A detached child first gets the container reference if it lacks
                                // one. It is then sized by GetMenuContextSize and opened as a
                                // separate window, using the event's Topmost flag and the
                                // multi-screen vertical setting.
                                if (data.IsDetach) {
                                    if (mdiChild.Container == null) {
                                        mdiChild.Container = this.PART_MdiContainer;
                                    }

                                    var size = GetMenuContextSize(data.MenuContext);
                                    CommonLogs.Debug(this, "[OnResolveWidget] call AddDetachWindow _size=" + size);
                                    mdiChild.AddDetachWindow(false,
                                        data.Topmost,
                                        size.Width,
                                        size.Height,
                                        -1,
                                        -1,
                                        null,
                                        true,
                                        this.multiScreenVertical,
                                        true);
                                }
                            }
                        } catch (Exception ex) {
                            CommonLogs.Error(this, ex);
                        }
                    }));

                }
            } catch (Exception e) {
                CommonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Returns the size for a detached window. It starts from the menu's own Width and Height,
        /// and these are replaced by the Width and Height saved under the menu's ControlName
        /// section of UserSettingINI only when both saved values parse as doubles.
        /// </summary>
        private Size GetMenuContextSize(MenuContext menuContext)
        {
            // Starting at 0 x 0 is what makes the null-menu branch below fall back to its
            // defaults.
            Size size = new Size(0,0);
            if (menuContext != null)
            {
                size.Width = menuContext.Width;
                size.Height = menuContext.Height;
                CommonLogs.Debug(this, $"[GetMenuContextSize] {menuContext.ControlName} menuContext.Width={menuContext.Width} menuContext.Height={menuContext.Height}");
                try
                {
                    // An absent key reads as the empty default, which fails to parse and keeps the
                    // menu's size.
                    string widthValue = Util.ReadString(menuContext.ControlName, "Width", "", UserSettingINI);
                    string heightValue = Util.ReadString(menuContext.ControlName, "Height", "", UserSettingINI);

                    double width = 0;
                    double height = 0;
                    // Both values must parse. If only the width parses, neither is used: Width
                    // "800" with Height "" keeps the menu's size.
                    if (double.TryParse(widthValue, out width) && double.TryParse(heightValue, out height))
                    {
                        CommonLogs.Debug(this, $"[GetMenuContextSize] {menuContext.ControlName} from UserSetting.ini Width={widthValue} Height={heightValue}");
                        size.Width = width;
                        size.Height = height;
                    }
                }
                catch(Exception)
                {
                    // Any failure while reading the settings falls back to the menu's size.
                    size.Width = menuContext.Width;
                    size.Height = menuContext.Height;
                }

                // Each dimension is checked on its own, and a value of zero or less is replaced by
                // the menu's value. Example: saved 0 x 600 with a menu width of 400 gives 400 x
                // 600. The menu's value itself is not checked and may still be zero or less.
                if (size.Width <= 0)
                {
                    size.Width = menuContext.Width;
                    CommonLogs.Debug(this, $"[GetMenuContextSize] {menuContext.ControlName} Width<=0 --> change Width={size.Width}");
                }
                if (size.Height <= 0)
                {
                    size.Height = menuContext.Height;
                    CommonLogs.Debug(this, $"[GetMenuContextSize] {menuContext.ControlName} Height<=0 --> change Height={size.Height}");
                }
            }
            else
            {
                // Without a menu context the size is still 0 x 0, so both checks always fire and
                // the result is 100 x 100.
                if (size.Width <= 0)
                {
                    size.Width = 100;
                }
                if (size.Height <= 0)
                {
                    size.Height = 100;
                }
                CommonLogs.Debug(this, $"[GetMenuContextSize] menuContext is null --> Width={size.Width} Height={size.Height}");
            }
            return size;
        }
        #endregion

        #endregion
    }

}
