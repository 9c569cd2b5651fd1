// Stand-in helper of the Agora RTC SDK (the SDK is not here): hands the stand-in's callbacks to the
// main thread's SynchronizationContext, as the SDK queues its callbacks for the main thread.
using System;
using System.Threading;

namespace Agora.Rtc
{
    /// <summary>Runs callbacks on a captured SynchronizationContext (or at once without one).</summary>
    internal static class RtcDispatch
    {
        internal static void Post(SynchronizationContext context, Action action)
        {
            if (context != null)
            {
                context.Post(_ => Run(action), null);
            }
            else
            {
                Run(action);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[Agora] callback failed: " + e);
            }
        }
    }
}
