using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.Utilities.Threading
{
    /// <summary>   Represents a recurring action. </summary>
    public sealed class RecurringAction : IDisposable
    {
        /// <summary>   Creates a new recurring action timer. </summary>
        /// <exception cref="ArgumentNullException">    Thrown when one or more required arguments are
        ///                                             null. </exception>
        /// <param name="action">       Delegate to an action function. </param>
        /// <param name="interval">     The interval between invocations. </param>
        /// <param name="scheduler">    (Optional) The scheduler. </param>
        public RecurringAction(Func<CancellationToken, Task> action, TimeSpan interval, TaskScheduler? scheduler = null)
        {
            mAction = action ?? throw new ArgumentNullException(nameof(action));
            mScheduler = scheduler ?? TaskScheduler.Default;

            // The first run happens after one interval, not straight away; use InvokeNow for an
            // immediate run.
            mRefreshTimer = new Timer(this.InvokeAction, null, interval, interval);
        }

        /// <summary> Releases unmanaged resources and performs other cleanup operations </summary>
        public void Dispose()
        {
            mRefreshTimer.Dispose();
            lock (mRefreshLock)
            {
                mDisposed = true;
                // Cancels a run that is still in progress so it does not outlive this object.
                mRefreshCancellationSource?.Cancel();
                mRefreshCancellationSource?.Dispose();
                mRefreshCancellationSource = null;
            }
        }

        /// <summary> Immediately invokes the action. </summary>
        public void InvokeNow()
        {
            this.InvokeAction(null);
        }

        private void InvokeAction(object? state)
        {
            CancellationToken cancellationToken;

            lock (mRefreshLock)
            {
                if (mDisposed)
                {
                    return;
                }

                // Starting a new run cancels the token of the previous one, so overlapping runs
                // are asked to stop.
                mRefreshCancellationSource?.Cancel();
                mRefreshCancellationSource = new CancellationTokenSource();
                cancellationToken = mRefreshCancellationSource.Token;
            }

            // StartNew with an async lambda returns a Task of a Task, so this continuation watches
            // only the start of the action, not its awaited completion.
            Task.Factory.StartNew(async () => await this.mAction.Invoke(cancellationToken).ConfigureAwait(false), cancellationToken, TaskCreationOptions.DenyChildAttach, mScheduler)
                .ContinueWith(
                    t =>
                    {
                        // Uncover inner exception
                        var ie = t.Exception?.InnerException;
                        // The unwrapped exception is discarded; failures are never reported to the
                        // caller.
                        while (ie is AggregateException)
                        {
                            ie = ie.InnerException;
                        }

                        // Nothing I can do right now
                    },
                    CancellationToken.None,
                    TaskContinuationOptions.OnlyOnFaulted,
                    TaskScheduler.Default);
        }

        private readonly Func<CancellationToken, Task> mAction;
        private readonly TaskScheduler mScheduler;
        private readonly Timer mRefreshTimer;
        private CancellationTokenSource? mRefreshCancellationSource;
        private readonly object mRefreshLock = new object();
        private bool mDisposed;
    }
}
