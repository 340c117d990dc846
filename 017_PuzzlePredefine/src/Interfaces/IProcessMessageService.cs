/*
 * Hands out one IEventPlatform for receiving and one for sending, plus an initialization call.
 */
using Puzzle.Interfaces.Infrastructure;

namespace Puzzle.Predefine.Interfaces
{
    public interface IProcessMessageService
    {
        IEventPlatform GetReceiveEventPlatform();

        IEventPlatform GetSendEventPlatform();

        void InitializeProcessMessageService();
    }
}
