using Puzzle.Predefine.Enum;
using System;

namespace Puzzle.Predefine.Domains
{
    /// <summary>What TextChecker lets a text box accept.</summary>
    public enum CheckTypeEnum
    {
        None = 0,
        Integer,
        Floating,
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
    }

    /// <summary>Asks a widget to add a tab (EventPlatformChannel_AddNewTab).</summary>
    public class AddNewTabEventPlatformArgs : EventPlatformArgs
    {
        public AddNewTabEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
            EventPlatformChannel = EventPlatformChannelEnum.EventPlatformChannel_AddNewTab;
        }
    }

    /// <summary>Parameters of a widget opened from a product (IMasterOpenWidget.SetOpenParameter).</summary>
    public class OpenWidgetEventPlatformArgs : EventPlatformArgs
    {
        public OpenWidgetEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }

        public string Symbol { get; set; }

        public decimal Price { get; set; }

        public int Lots { get; set; }
    }
}
