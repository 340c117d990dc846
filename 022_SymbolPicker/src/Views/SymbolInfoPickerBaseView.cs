/*
 * Base view for symbol pickers that keep class information and answer event-platform messages
 * addressed to their own channel. On load, and when an options class picker reports it has closed,
 * the view publishes a class-type-info query if its view model has no `ClassInfo` yet. Messages on
 * the class-type-info channel store the received value. Clear-strategy-grid-view messages with the
 * strings "AddAll" or "Add" append symbols to `SymbolInfoPickerView.strategyItems`, skipping
 * symbols already present. Other payloads of that message record new-tab settings and then return
 * the selection. Window mode sends it as a window-keyed message and closes the window, and
 * otherwise it is published on the symbol-info-picker channel.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace SymbolPicker.Views
{
    public class SymbolInfoPickerBaseView : BaseUserControl
    {
        /// <summary>
        /// Cached cast of the base `viewModel`, filled on first access. If the cast yields null,
        /// the field stays null and the cast is tried again on the next access.
        /// </summary>
        SymbolInfoPickerBaseViewModel symbolInfoPickerBaseViewModel;
        SymbolInfoPickerBaseViewModel SymbolInfoPickerBaseViewModel
        {
            get
            {
                if (symbolInfoPickerBaseViewModel == null)
                {
                    symbolInfoPickerBaseViewModel = viewModel as SymbolInfoPickerBaseViewModel;
                }
                return symbolInfoPickerBaseViewModel;
            }
        }
        protected override void OnLoaded()
        {
            base.OnLoaded();
            // The query is published only while no class info is held. The
            // `ChannelByClassTypeInfo` case below is where incoming messages set `ClassInfo`.
            if (SymbolInfoPickerBaseViewModel.ClassInfo == null)
            {
                var arg = new Puzzle.Predefine.Domains.EventPlatformArgs(this,channel);
                arg.SetChannel(EventPlatformChannelEnum.ChannelByString_Query_GetClassTypeInfo);
                eventPlatform.Publish(arg);
            }
        }
        protected override void OnEventPlatformMessage(object message)
        {
            try
            {
                var eventPlatformArgs = message as Puzzle.Predefine.Domains.EventPlatformArgs;
                // Messages whose `Guid` differs from this view's channel id are ignored.
                if (eventPlatformArgs != null && eventPlatformArgs.Guid == GetChannelId())
                {
                    switch (eventPlatformArgs.EventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.ChannelBySymbolInfoList_ClearStrategyGridView_Event:
                            {
                                // A picker that is not `Visible` ignores this message entirely.
                                if (Visibility != Visibility.Visible)
                                {
                                    break;
                                }
                                if (eventPlatformArgs.Args is string)
                                {
                                    if ((string)eventPlatformArgs.Args == "AddAll")
                                    {
                                        //GetAllSymbol
                                        var data = viewModel.GetAllSymbol();
                                        // For "AddAll", a null result from `GetAllSymbol`, or one
                                        // that is not a `List<SymbolInfoBase>`, adds nothing.
                                        if (data == null)
                                        {
                                            break;
                                        }
                                        var symbols = data as List<SymbolInfoBase>;
                                        if (symbols == null)
                                        {
                                            break;
                                        }
                                        foreach (var symbolInfo in symbols)
                                        {
                                            // Each symbol gets its own callback queued at
                                            // `ContextIdle` priority, so the additions run later
                                            // on the UI thread. The duplicate check inside each
                                            // callback sees items added by earlier callbacks of
                                            // the same batch, so repeated symbols in one batch are
                                            // added once. Each callback scans the whole list, so
                                            // adding n symbols costs on the order of n²
                                            // comparisons.
                                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                            {
                                                try
                                                {
                                                    //  檢查是否已存在
                                                    bool IsExist = false;
                                                    foreach (var i in SymbolInfoPickerView.strategyItems)
                                                    {
                                                        if (i.Symbol == symbolInfo.Symbol)
                                                        {
                                                            IsExist = true;
                                                            break;
                                                        }
                                                    }
                                                    if (!IsExist)
                                                    {
                                                        SymbolInfoPickerView.strategyItems.Add(new StrategyItem(symbolInfo));
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    TCoreAPI.Logger.Exception(this, ex);
                                                }
                                            }));
                                        }
                                        break;
                                    }
                                    // A string other than "AddAll" or "Add" does nothing.
                                    if ((string)eventPlatformArgs.Args != "Add")
                                    {
                                        break;
                                    }
                                    // "Add" accepts two result shapes. A single `SymbolInfoBase`
                                    // is queued and the case ends. Otherwise a
                                    // `List<SymbolInfoBase>` is queued item by item, and null or
                                    // any other shape adds nothing.
                                    var selectedSymbolInfos = viewModel.GetSelected();
                                    if (selectedSymbolInfos != null)
                                    {
                                        var selectedSymbolInfo = selectedSymbolInfos as SymbolInfoBase;
                                        if (selectedSymbolInfo != null)
                                        {
                                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                            {
                                                try
                                                {
                                                    //  檢查是否已存在
                                                    bool IsExist = false;
                                                    foreach (var i in SymbolInfoPickerView.strategyItems)
                                                    {
                                                        if (i.Symbol == selectedSymbolInfo.Symbol)
                                                        {
                                                            IsExist = true;
                                                            break;
                                                        }
                                                    }
                                                    if (!IsExist)
                                                    {
                                                        SymbolInfoPickerView.strategyItems.Add(new StrategyItem(selectedSymbolInfo));
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    TCoreAPI.Logger.Exception(this, ex);
                                                }
                                            }));
                                            break;
                                        }
                                    }
                                    if (selectedSymbolInfos == null)
                                    {
                                        break;
                                    }
                                    var selectedSymbolInfos2 = selectedSymbolInfos as List<SymbolInfoBase>;
                                    if (selectedSymbolInfos2 == null)
                                    {
                                        break;
                                    }

                                    foreach (var symbolInfo in selectedSymbolInfos2)
                                    {
                                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                //  檢查是否已存在
                                                bool IsExist = false;
                                                foreach (var i in SymbolInfoPickerView.strategyItems)
                                                {
                                                    if (i.Symbol == symbolInfo.Symbol)
                                                    {
                                                        IsExist = true;
                                                        break;
                                                    }
                                                }
                                                if (!IsExist)
                                                {
                                                    SymbolInfoPickerView.strategyItems.Add(new StrategyItem(symbolInfo));
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                TCoreAPI.Logger.Exception(this, ex);
                                            }
                                        }));
                                    }

                                    break;
                                }
                                else
                                {
                                    // A bool payload sets only `IsAddNewTab`. A `List<object>`
                                    // payload must hold a bool at index 0 and an int at index 1,
                                    // otherwise the cast throws and the outer catch logs it. For
                                    // example, [true, 1] sets `IsAddNewTab` true and `AddType` 1.
                                    if (eventPlatformArgs.Args is bool)
                                    {
                                        var isAddOne = (bool)eventPlatformArgs.Args;
                                        IsAddNewTab = isAddOne;
                                    }
                                    else if(eventPlatformArgs.Args is List<object>)
                                    {
                                        var objs = eventPlatformArgs.Args as List<object>;
                                        IsAddNewTab = (bool)objs[0];
                                        AddType = (int)objs[1];
                                    }

                                    var selectedSymbolInfos = viewModel.GetSelected();
                                    // For `SelectionType` 2 or 3, a list selection must hold
                                    // exactly two symbols. Any other count returns without
                                    // publishing or closing, while a selection that is not a list
                                    // passes this check.
                                    if (viewModel.SelectionType == 2)
                                    {
                                        var selectedSymbolInfos2 = selectedSymbolInfos as List<SymbolInfoBase>;
                                        if (selectedSymbolInfos2 != null)
                                        {
                                            if (selectedSymbolInfos2.Count != 2)
                                            {
                                                return;
                                            }
                                        }
                                    }

                                    if (viewModel.SelectionType == 3)
                                    {
                                        var selectedSymbolInfos2 = selectedSymbolInfos as List<SymbolInfoBase>;
                                        if (selectedSymbolInfos2 != null)
                                        {
                                            if (selectedSymbolInfos2.Count != 2)
                                            {
                                                return;
                                            }
                                        }
                                    }

                                    if (selectedSymbolInfos != null)
                                    {
                                        // In window mode, the selection is sent as a data message
                                        // whose key ends with the hosting window's hash code, so
                                        // the key differs between windows. The window is then
                                        // closed. Both steps run in a Normal-priority callback
                                        // after this handler returns.
                                        if (viewModel.ProductSelectorWindowMode)
                                        {
                                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                            {
                                                try
                                                {
                                                    var window = Window.GetWindow(this);
                                                    Func.SendMessage(this, MessageType.Data, selectedSymbolInfos, "SymbolPickerReturn_" + window.GetHashCode());
                                                    window.Close();
                                                }
                                                catch (Exception ex)
                                                {
                                                    TCoreAPI.Logger.Exception(this, ex);
                                                }
                                            }));
                                            break;
                                        }
                                        // Outside window mode, the selection is published on the
                                        // symbol-info-picker channel with merge off.
                                        FireSymbolSelectedEvent(selectedSymbolInfos, EventPlatformChannelEnum.ChannelBySymbolInfoPicker, false);
                                    }
                                    break;
                                }
                            }
                        case EventPlatformChannelEnum.ChannelByOptionsClassTypeInfoPicker_PickerClosed_Event:
                            {
                                // Repeats the load-time query when an options class picker closes
                                // and no class info is held yet.
                                if (SymbolInfoPickerBaseViewModel.ClassInfo == null)
                                {
                                    var arg = new Puzzle.Predefine.Domains.EventPlatformArgs(this, channel);
                                    arg.SetChannel(EventPlatformChannelEnum.ChannelByString_Query_GetClassTypeInfo);
                                    eventPlatform.Publish(arg);
                                }
                                break;
                            }
                        case EventPlatformChannelEnum.ChannelByClassTypeInfo:
                            {
                                // Only a `ClassTypeInfo` payload replaces `ClassInfo`. Null or
                                // other payloads leave it unchanged.
                                var classTypeInfo = eventPlatformArgs.Args as ClassTypeInfo;
                                if (classTypeInfo != null)
                                {
                                    SymbolInfoPickerBaseViewModel.ClassInfo = classTypeInfo;
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while handling the message is logged, and the rest of that
                // message's handling is dropped.
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

    }
}
