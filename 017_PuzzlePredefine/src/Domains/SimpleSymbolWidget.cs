using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Windows.Controls;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// Base of a widget that shows one symbol. The host gives it a channel (SetChannelId), whose
    /// event platform carries the messages between the widget and the controls inside it; each
    /// message comes to OnEventPlatformMessage.
    /// </summary>
    public class SimpleSymbolWidget : UserControl, IMasterWidget, IMasterOpenWidget, IAddNewTabWidget
    {
        protected IMdiWindow mdiWindow;

        protected IEventPlatform eventPlatform;

        protected Guid channel = Guid.Empty;

        /// <summary>The symbol last applied.</summary>
        protected SymbolInfoBase symbolInfo;

        protected ISymbolInfoService SymbolInfoService => SymbolInfoBase.SymbolInfoService;

        public IMdiWindow MdiWindow => mdiWindow;

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;
        }

        public Guid GetChannelId()
        {
            return channel;
        }

        /// <summary>Joins the channel's event platform, leaving the one joined before.</summary>
        public void SetChannelId(Guid guid)
        {
            if (eventPlatform != null)
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
            channel = guid;
            eventPlatform = ServiceLocator.Current.GetInstance<IEventPlatformFactory>().FetchEventPlatform(channel.ToString());
            eventPlatform.Subscribe(OnEventPlatformMessage);
        }

        protected virtual void OnEventPlatformMessage(object obj)
        {
        }

        protected virtual void ApplySymbol(SymbolInfoBase symbolInfoBase)
        {
            symbolInfo = symbolInfoBase;
        }

        protected virtual void ApplyTradingAccount(TradingAccount tradingAccount)
        {
        }

        public virtual string GetSettingString()
        {
            return string.Empty;
        }

        public virtual void SetSettingString(string setting)
        {
        }

        public virtual void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
        }

        public virtual void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        /// <summary>Leaves the channel.</summary>
        public virtual void Dispose()
        {
            if (eventPlatform != null)
                eventPlatform.Unsubscribe(OnEventPlatformMessage);
        }
    }
}
