using Puzzle.Predefine.Enum;

namespace WPF.MDI
{
    /// <summary>
    /// Channels the window publishes on for its content; the account filter goes out on the same
    /// channel as the filter menu's (SetFilterAccount), so the content gets it either way.
    /// </summary>
    public enum EventPlatformEnum
    {
        FILTER_BROKER_ACC = EventPlatformChannelEnum.SetFilterAccount,
    }
}
