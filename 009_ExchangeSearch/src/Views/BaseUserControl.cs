/*
 * Shared base for the search selectors: it binds a control to an event-platform channel, publishes
 * the combo box selection on that channel, and passes filter messages to the view model.
 * SetChannelId swaps the subscription, replays the last selection, and then lets the derived view
 * send its opening requests through ChannelAccept. Loaded and Unloaded attach and detach both the
 * channel handler and a framework message group keyed by the host window.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ExchangeSearch.Views
{
    public abstract class BaseUserControl : UserControl, IChannelObject, IMdiChildAppendContent, IWidget, IDisposable
    {
        protected IMdiWindow mdiWindow;

        protected IEventPlatform eventPlatform;

        protected IEventPlatformFactory eventPlatformFactory;
        /// <summary>
        /// Holds the latest combo box selection, kept even before a channel exists so that FireLast
        /// can publish it later.
        /// </summary>
        protected object lastSelectionItem;
        protected abstract EventPlatformChannelEnum EventPlatformChannelEnum { get; }

        protected abstract void ChannelAccept();

        protected ViewModels.BaseViewModel ViewModel { get; set; }

        public bool IsAppendContent { get; set; } = false;

        public IMdiWindow MdiWindow { get { return mdiWindow; } }

        public bool IsAddNewTab { get; set; }

        protected void MdiChildClose()
        {
            if (mdiWindow == null)
                return;

            if (IsAppendContent)
            {
                // Appended content only has its mask closed; a standalone child closes its whole
                // MDI window.
                mdiWindow.CloseMask(false);
            }
            else
            {
                mdiWindow.CloseMdiWindow();
            }
        }

        protected Guid channel = Guid.Empty;

        public Guid GetChannelId()
        {
            return channel;
        }

        public void SetChannelId(Guid channel)
        {
            if (eventPlatform != null)
                eventPlatform.Unsubscribe(OnChannelMessage);

            this.channel = channel;
            // The event platform is looked up by the channel Guid in string form.
            eventPlatform = eventPlatformFactory.FetchEventPlatform(this.channel.ToString());
            eventPlatform.Subscribe(OnChannelMessage);

            // Order matters: the last selection is republished on the new channel before
            // ChannelAccept sends the derived view's requests.
            FireLast();
            ChannelAccept();
        }

        public abstract void OnChannelMessage(object message);

        protected void FireLast()
        {
            if (lastSelectionItem != null)
                FireChanged(lastSelectionItem);
        }

        public abstract void SetFocus();

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        protected void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A control loaded without a channel takes one from TryGetChannel; a control that
            // already has a channel re-adds the handler that Unloaded removed.
            if (channel == Guid.Empty)
                SetChannelId(this.TryGetChannel());
            else if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(OnChannelMessage);
                eventPlatform.Subscribe(OnChannelMessage);
            }

            var window = Window.GetWindow(this);
            // The group name carries the host window's hash code, which limits filter messages to
            // controls in that window; OnFrameworkMessageEx rebuilds the same name to match.
            I4Framework.Func.RegisterMessage(this, "ExchangeSearch_FilterSymbolType_" + window.GetHashCode().ToString(), false);
        }

        protected void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (eventPlatform != null)
                eventPlatform.Unsubscribe(OnChannelMessage);

            I4Framework.Func.UnRegisterAllMessage(this);
        }

        protected void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                this.lastSelectionItem = comboBox.SelectedItem;
                // Without a channel the selection is only remembered; SetChannelId publishes it
                // later through FireLast.
                if (channel != Guid.Empty)
                {
                    FireChanged(comboBox.SelectedItem);
                }
            }
        }

        protected void ComboBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Reapplies the default or first item after the bound source changes.
            ViewModel.SelectDefault();
        }


        private void FireChanged(object obj)
        {
            if (eventPlatform == null)
                return;

            // Publishes the item tagged with the derived class's channel enum, and carries
            // IsAddNewTab along.
            var args = new AddNewTabEventPlatformArgs(this, channel)
            {
                Args = obj,
                IsAddNewTab = IsAddNewTab
            };
            args.SetChannel(EventPlatformChannelEnum);
            eventPlatform.Publish(args);
        }

        public void Dispose()
        {
            ViewModel.Release();
        }

        public void ResetState()
        {

        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            var window = Window.GetWindow(this);
            string grounpName = "ExchangeSearch_FilterSymbolType_" + window.GetHashCode().ToString();

            if (Group.ToString() == grounpName)
            {
                if (MsgData != null)
                {
                    if (MsgData is List<SymbolType> symbolTypeList)
                    {
                        // A received list is copied with ToList before it replaces the filter.
                        ThreadStart startAction = new ThreadStart(() =>
                        {
                            ViewModel.SymbolTypeFilterList = symbolTypeList.ToList();
                            ViewModel.Init();
                        });

                        // The work is queued on the UI dispatcher at ContextIdle; ThreadStart is
                        // only used as the delegate type here and starts no thread.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, startAction);
                        return;
                    }
                }

                if (MsgData != null && MsgData is SymbolType)
                {
                    var symbolType = (SymbolType)MsgData;
                    // A single SymbolType other than NON is appended in place. Add bypasses the
                    // SymbolTypeFilterList setter, so Init is the call that rebuilds the items.
                    if (symbolType != SymbolType.NON)
                    {
                        ThreadStart startAction = new ThreadStart(() =>
                        {
                            ViewModel.SymbolTypeFilterList.Add(symbolType);
                            ViewModel.Init();
                        });

                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, startAction);
                    }
                }
            }
        }
    }
}
