/*
 * Selector for an exchange's classification types that stays in step with an exchange selector on
 * the same channel. When it gets a channel it publishes two requests. ExchangeSearchView answers
 * the 市場分類頻道群組 request by republishing its last ExchangeInfo on 市場頻道, and this view loads that
 * exchange into its view model. This view's own combo box selections go out on 市場分類頻道.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using Predefine.Utilities;
using System;
using ExchangeSearch.ViewModels;
using System.Windows;
using System.Windows.Controls;
using ExchangeSearch;

namespace ExchangeSearch.Views
{
    /// <summary>
    /// ClassTypeSearchView.xaml 的互動邏輯
    /// </summary>
    public partial class ClassTypeSearchView : BaseUserControl
    {
        protected override EventPlatformChannelEnum EventPlatformChannelEnum
        {
            get
            {
                return EventPlatformChannelEnum.市場分類頻道;
            }
        }

        //利用CONSTRUCTOR 初始化有利於單元測試呼叫
        public ClassTypeSearchView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            // ViewModel is whatever DataContext holds after InitializeComponent; any other type
            // leaves it null.
            ViewModel = DataContext as ClassTypeSearchViewModel;
            this.eventPlatformFactory = eventPlatformFactory;
        }

        void ApplyClassTypeInfo(ClassTypeInfo classTypeInfo)
        {
            ViewModel.SelectedItem = classTypeInfo;
        }

        public override void OnChannelMessage(object message)
        {
            try
            {
                if (message is EventPlatformArgs echannelArgs)
                {
                    // Messages on other channels are ignored, and so are this control's own
                    // publications.
                    if (echannelArgs.Guid == channel && echannelArgs.Sender != this)
                    {
                        //市場選擇的資料通道
                        if (echannelArgs.EventPlatformChannel == EventPlatformChannelEnum.市場頻道)
                        {
                            if (echannelArgs.Args is ExchangeInfo exchangeInfo)
                            {
                                if (ViewModel is ClassTypeSearchViewModel viewModel)
                                {
                                    // Setting ExchangeInfo reloads the classification list for
                                    // that exchange.
                                    viewModel.ExchangeInfo = exchangeInfo;
                                }
                            }
                        }
                        else if (echannelArgs.EventPlatformChannel == EventPlatformChannelEnum.市場分類查詢頻道)
                        {
                            // A query on 市場分類查詢頻道 is answered by republishing the last selection.
                            FireLast();
                        }
                        else if (echannelArgs.EventPlatformChannel == EventPlatformChannelEnum.市場分類頻道)
                        {
                            if (echannelArgs.Args is ClassTypeInfo classTypeInfo)
                            {
                                if (ViewModel is ClassTypeSearchViewModel viewModel)
                                {
                                    // Another view's classification becomes the default. It is
                                    // selected only if it is in the current list, either now or
                                    // after the next reload.
                                    viewModel.DefaultSelectedItem = classTypeInfo;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public override void SetFocus()
        {

        }

        protected override void ChannelAccept()
        {
            //向市場頻道群組詢問
            var args = new EventPlatformArgs(this, channel);
            args.SetChannel(EventPlatformChannelEnum.市場分類群組);
            // Both requests carry no Args; only the channel tag tells receivers what is asked.
            eventPlatform.Publish(args);

            args = new EventPlatformArgs(this, channel);
            args.SetChannel(EventPlatformChannelEnum.市場分類頻道群組);
            eventPlatform.Publish(args);
        }
    }
}
