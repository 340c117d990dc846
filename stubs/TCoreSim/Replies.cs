// Stand-in for the way the trading core's answers reach a client: after the call that asked has
// returned, as an out-of-process server's do. They come on the asking thread's
// SynchronizationContext (a UI thread's dispatcher) when it has one, else on a worker thread once
// the core's reply time has passed (ReplyDelayMs of TCoreSim.ini).
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace TCoreSim
{
    public static class Replies
    {
        public static void Send(SynchronizationContext context, Action reply)
        {
            // A client handler that throws does not reach the core.
            Action safe = () => { try { reply(); } catch (Exception) { } };
            if (context != null) context.Post(_ => safe(), null);
            else Task.Delay(int.Parse(Settings.Get("ReplyDelayMs", "50"), CultureInfo.InvariantCulture)).ContinueWith(_ => safe());
        }
    }
}
