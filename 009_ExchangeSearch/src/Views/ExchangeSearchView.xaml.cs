/*
 * Exchange selector that publishes its choice on 市場頻道 and takes symbol-type filters and defaults
 * from other views on the same channel. A single incoming SymbolType is added to the view model's
 * filter, and a list replaces it. A 市場分類頻道群組 request makes it republish the last exchange, and
 * another view's ExchangeInfo becomes the default selection. When it gets a channel, it publishes
 * one request on 市場頻道群組.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Predefine.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ExchangeSearch.Views
{
    /// <summary>
    /// ExchangeSearchView.xaml 的互動邏輯
    /// </summary>
    public partial class ExchangeSearchView : BaseUserControl
    {
        protected override EventPlatformChannelEnum EventPlatformChannelEnum
        {
            get
            {
                return EventPlatformChannelEnum.市場頻道;
            }
        }

        //利用CONSTRUCTOR 初始化有利於單元測試呼叫
        public ExchangeSearchView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;

            var viewModel = DataContext as ViewModels.ExchangeSearchViewModel;
            // The cast gives null if DataContext holds any other type.
            ViewModel = viewModel;
        }

        void ApplyExchangeInfo(ExchangeInfo exchangeInfo)
        {
            ViewModel.SelectedItem = exchangeInfo;
        }

        public override void OnChannelMessage(object message)
        {
            try
            {
                if (message is EventPlatformArgs args)
                {
                    // Only messages from other senders on this control's channel are handled.
                    if (args.Sender != this && args.Guid == channel)
                    {
                        if (args.EventPlatformChannel == EventPlatformChannelEnum.商品類型頻道)
                        {
                            if (args.Args is Puzzle.Predefine.Domains.Services.Quote.SymbolType symbolType)
                            {
                                if (ViewModel is ViewModels.ExchangeSearchViewModel viewModel)
                                {
                                    // The type is added in place, so the setter does not run and
                                    // the item list is not rebuilt until the next reload.
                                    viewModel.SymbolTypeFilterList.Add(symbolType);
                                }
                            }
                        }

                        if (args.EventPlatformChannel == EventPlatformChannelEnum.商品類型頻道)
                        {
                            if (args.Args is List<Puzzle.Predefine.Domains.Services.Quote.SymbolType> symbolTypeList)
                            {
                                if (ViewModel is ViewModels.ExchangeSearchViewModel viewModel)
                                {
                                    // A copy of the list replaces the filter through the setter,
                                    // which rebuilds the items.
                                    viewModel.SymbolTypeFilterList = symbolTypeList.ToList();
                                }
                            }
                        }

                        else if (args.EventPlatformChannel == EventPlatformChannelEnum.市場分類頻道群組)
                        {
                            // This answers ClassTypeSearchView's request from ChannelAccept: the
                            // last exchange is republished on 市場頻道, and that view loads its
                            // classifications from it.
                            FireLast();
                        }
                        else if (args.EventPlatformChannel == EventPlatformChannelEnum.市場頻道)
                        {
                            if (args.Args is ExchangeInfo exchangeInfo)
                            {
                                if (ViewModel is ViewModels.ExchangeSearchViewModel viewModel)
                                {
                                    // The exchange is selected only if it is in the current list,
                                    // either now or after the next reload.
                                    viewModel.DefaultSelectedItem = exchangeInfo;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        protected override void ChannelAccept()
        {
            //向市場頻道群組詢問
            var args = new EventPlatformArgs(this, channel);
            args.SetChannel(EventPlatformChannelEnum.市場頻道群組);
            // Sent with no Args; receivers act on the channel tag alone.
            eventPlatform.Publish(args);
        }

        public override void SetFocus()
        {

        }
    }
}
