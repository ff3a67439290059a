using System;
using System.Threading;

namespace DTuneInterface
{
    /// <summary>
    /// Runs work on the UI thread. A host with a UI sets UIContext; without one the action runs on
    /// the calling thread.
    /// </summary>
    public static class Execute
    {
        public static SynchronizationContext UIContext { get; set; }

        public static void OnUIandWait(Action action)
        {
            if (UIContext == null)
            {
                action();
            }
            else
            {
                UIContext.Send(_ => action(), null);
            }
        }

        public static void OnUI(Action action)
        {
            if (UIContext == null)
            {
                action();
            }
            else
            {
                UIContext.Post(_ => action(), null);
            }
        }
    }
}
