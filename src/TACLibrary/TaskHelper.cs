using System;
using System.Threading;
using System.Threading.Tasks;

namespace TACLibrary
{
    public static class TaskHelper
    {
        #region Run

        // In the background: work on a pool thread, then done(exception or null) posted to the caller's synchronization
        // context (on the worker when there is none), skipped once cts is cancelled. Otherwise both at once on this thread.
        public static void RunWithCancellableThread(Action work, Action<Exception> done, CancellationTokenSource cts, bool inBackground)
        {
            if (!inBackground)
            {
                done(TaskHelper.Run(work));
                return;
            }

            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(delegate()
            {
                Exception error = TaskHelper.Run(work);
                if (TaskHelper.IsCancelled(cts))
                {
                    return;
                }

                if (context == null)
                {
                    done(error);
                }
                else
                {
                    context.Post(delegate(object state)
                    {
                        if (!TaskHelper.IsCancelled(cts))
                        {
                            done(error);
                        }
                    }, null);
                }
            });
        }

        private static Exception Run(Action work)
        {
            try
            {
                work();
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        // IsCancellationRequested stays readable after the source is disposed (the callers dispose it in done / on dispose).
        private static bool IsCancelled(CancellationTokenSource cts)
        {
            return cts != null && cts.IsCancellationRequested;
        }

        #endregion
    }
}
