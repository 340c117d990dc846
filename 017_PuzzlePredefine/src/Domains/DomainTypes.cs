using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains
{
    /// <summary>What TextChecker lets a text box accept.</summary>
    public enum CheckTypeEnum
    {
        None = 0,
        Integer,
        Floating,
    }

    /// <summary>One page of a symbol search (ISymbolInfoService.SymbolLookup).</summary>
    public class SymbolLookupStruct
    {
        public int PageIndex { get; set; }

        /// <summary>Number of symbols that match, over all pages.</summary>
        public int TotalCount { get; set; }

        public List<SymbolInfoBase> SymbolList { get; } = new List<SymbolInfoBase>();
    }

    /// <summary>A week of trading sessions of one instrument (ITradingSessionService).</summary>
    public class WeekTradingSession
    {
    }

    /// <summary>One diagnostic message (IDiagnosticManager).</summary>
    public class DiagnosticStatementBase
    {
    }

    /// <summary>
    /// A message on an event platform: who sent it and the channel (widget instance) it is for.
    /// </summary>
    public class EventPlatformArgs
    {
        public EventPlatformArgs(object sender, Guid guid)
        {
            Sender = sender;
            Guid = guid;
        }

        public object Sender { get; set; }

        public Guid Guid { get; set; }

        public EventPlatformChannelEnum EventPlatformChannel { get; set; }

        public object Args { get; set; }

        public void SetChannel(EventPlatformChannelEnum channel)
        {
            EventPlatformChannel = channel;
        }
    }

    /// <summary>Tells the controls of a widget's channel whether the widget follows the common symbol.</summary>
    public class SetSyncSymbolEventPlatformArgs : EventPlatformArgs
    {
        public SetSyncSymbolEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
            EventPlatformChannel = EventPlatformChannelEnum.EventPlatformChannel_SetSyncSymbol;
        }

        public bool IsSync { get; set; }
    }

    /// <summary>Gives the controls of a widget's channel the window the widget is in.</summary>
    public class SetMdiWindowEventPlatformArgs : EventPlatformArgs
    {
        public SetMdiWindowEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }

        public Puzzle.Predefine.Interfaces.IMdiWindow MdiWindow { get; set; }
    }

    /// <summary>Tells the controls of a widget's channel whether, and to which account, the widget is locked.</summary>
    public class AccountLockEventPlatformArgs : EventPlatformArgs
    {
        public AccountLockEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }

        public bool LockAccount { get; set; }

        public string LockBrokerID { get; set; }

        public string LockAccountID { get; set; }
    }

    /// <summary>Asks a widget to add a tab (EventPlatformChannel_AddNewTab).</summary>
    public class AddNewTabEventPlatformArgs : EventPlatformArgs
    {
        public AddNewTabEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
            EventPlatformChannel = EventPlatformChannelEnum.EventPlatformChannel_AddNewTab;
        }

        public int AddType { get; set; }

        public bool IsAddNewTab { get; set; }

        /// <summary>The picks go to the widget as one merged tab.</summary>
        public bool IsMergeTab { get; set; }

        /// <summary>The sending widget's start-up parameter (widget_menu.txt).</summary>
        public string StartUpParam { get; set; }
    }

    /// <summary>Parameters of a widget opened from a product (IMasterOpenWidget.SetOpenParameter).</summary>
    public class OpenWidgetEventPlatformArgs : EventPlatformArgs
    {
        public OpenWidgetEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }

        /// <summary>The widget to open.</summary>
        public new MenuGroupItems Args { get; set; }

        public string Symbol { get; set; }

        public string Month { get; set; }

        public ClassTypeInfo ClassTypeInfo { get; set; }

        public decimal Price { get; set; }

        public int Lots { get; set; }

        public string BrokerId { get; set; }

        public string AccountId { get; set; }

        /// <summary>The element the request came from.</summary>
        public object From { get; set; }

        public string SourceGuid { get; set; }

        public string WidgetTitle { get; set; }

        public string Param { get; set; }

        public string StartUpParam { get; set; }

        public bool AddNewWindow { get; set; }

        public bool IsTopmost { get; set; }

        public bool SyncSymbol { get; set; }
    }

    /// <summary>Opens a widget that adds its picks as a new tab or into the current one.</summary>
    public class OpenAddNewTabWidgetEventPlatformArgs : OpenWidgetEventPlatformArgs
    {
        public OpenAddNewTabWidgetEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }

        public bool IsAddNewTab { get; set; }
    }
}
