using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxriNo.Utilities.Threading
{
    /// <summary> Represents a throttled progress object that reports to a <see cref="SynchronizationContext"/>. </summary>
    /// <typeparam name="TProgress"> Specifies the type of progress to report. </typeparam>
    public sealed class ThrottledProgress<TProgress> : IProgress<TProgress>, IDisposable
    {
        /// <summary> The minimum granularity for a timer is 0.05s. We can't report progress any faster than that. </summary>
        private static readonly TimeSpan cMinimumTimerGranularity = TimeSpan.FromMilliseconds(50);

        /// <summary>   Gets the minimum interval. </summary>
        /// <value> The minimum interval. </value>
        public TimeSpan MinimumInterval { get; }

        /// <summary>   Creates a new <see cref="ThrottledProgress{T}"/> instance that posts to the current synchronization context. </summary>
        /// <param name="delegateAction">   The delegate action to post to. </param>
        /// <param name="minimumInterval">  The minimum interval. </param>
        public ThrottledProgress(Action<TProgress> delegateAction, TimeSpan minimumInterval) : this(delegateAction, minimumInterval, SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current)
        {
        }

        /// <summary>   Creates a new <see cref="ThrottledProgress{T}"/> instance that posts using the specified synchronization context. </summary>
        /// <param name="delegateAction">       The delegate action to post to. </param>
        /// <param name="minimumInterval">      The minimum interval. </param>
        /// <param name="synchronizationContext">The syncryonization context to use. </param>
        public ThrottledProgress(Action<TProgress> delegateAction, TimeSpan minimumInterval, SynchronizationContext synchronizationContext)
        {
            this.mDelegateAction = delegateAction ?? throw new ArgumentNullException(nameof(delegateAction));
            this.MinimumInterval = minimumInterval;
            this.mSynchronizationContext = synchronizationContext ?? throw new ArgumentNullException(nameof(synchronizationContext));
        }

        /// <summary>   Creates a new <see cref="ThrottledProgress{T}"/> instance that posts using the specified task scheduler. </summary>
        /// <param name="delegateAction">   The delegate action to post to. </param>
        /// <param name="minimumInterval">  The minimum interval. </param>
        /// <param name="taskScheduler">    (Optional) the task scheduler. </param>
        public ThrottledProgress(Action<TProgress> delegateAction, TimeSpan minimumInterval, TaskScheduler taskScheduler)
        {
            this.mDelegateAction = delegateAction ?? throw new ArgumentNullException(nameof(delegateAction));
            this.MinimumInterval = minimumInterval;
            this.mScheduler = taskScheduler ?? throw new ArgumentNullException(nameof(taskScheduler));
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            lock (this.mLock)
            {
                // The check keeps a second Dispose from using the source after it has been
                // disposed.
                if (!mDisposedCancellationSource.IsCancellationRequested)
                {
                    mDisposedCancellationSource.Cancel();
                    mDisposedCancellationSource.Dispose();
                }

                // Cancelling makes the delayed task skip its report, so the pending value is
                // delivered here instead.
                if (this.mPendingProgressReportTask != null)
                {
                    // There's a pending update! No need to wait for the timer...
                    this.InvokeDelegate(this.mPendingProgressReport!);
                }
            }
        }

        /// <summary> Reports a progress update. </summary>
        /// <param name="value">    The value of the updated progress. </param>
        public void Report(TProgress value)
        {
            lock (this.mLock)
            {
                if (this.mDisposedCancellationSource.IsCancellationRequested)
                {
                    return;
                }

                // While a delayed report is waiting, only the newest value is kept; values in
                // between are dropped.
                if (this.mPendingProgressReportTask != null)
                {
                    // We already have a pending task; we can just record this and let the timer run
                    this.mPendingProgressReport = value;
                    return;
                }

                var now = DateTimeOffset.Now;
                // Example: a 500 ms interval with the last report 200 ms ago gives a 300 ms delay.
                var delay = this.MinimumInterval - (now - this.mLastReport);
                // Delays under 50 ms are not worth a timer, so the value is reported at once.
                if (delay < cMinimumTimerGranularity)
                {
                    this.InvokeDelegate(value);
                    this.mLastReport = now;
                    return;
                }

                this.mPendingProgressReport = value;
                // mLastReport is not updated after the delayed report, so the next Report measures
                // from the last immediate one.
                this.mPendingProgressReportTask = this.ReportAfterDelay(delay, this.mDisposedCancellationSource.Token);
            }
        }

        private async Task ReportAfterDelay(TimeSpan delay, CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(delay, cancellationToken).ConfigureAwait(false);

                // Catches a Dispose that happened right after the delay ended.
                cancellationToken.ThrowIfCancellationRequested();

                lock (this.mLock)
                {
                    this.InvokeDelegate(this.mPendingProgressReport!);
                    // Clearing the task inside the lock lets the next Report start a fresh delay.
                    this.mPendingProgressReportTask = null;
                }
            }
            catch (OperationCanceledException)
            {
                // I be expecting this if the object is disposed
            }
        }

        private void InvokeDelegate(TProgress progress)
        {
            // Exactly one of mScheduler or mSynchronizationContext is set, depending on the
            // constructor used.
            if (this.mScheduler != null)
            {
                Task.Factory.StartNew(() => this.mDelegateAction(progress), CancellationToken.None, TaskCreationOptions.DenyChildAttach, this.mScheduler);
            }
            else
            {
                mSynchronizationContext!.Post(o => this.mDelegateAction(progress), null);
            }
        }

        private readonly Action<TProgress> mDelegateAction;
        private readonly TaskScheduler? mScheduler;
        private readonly SynchronizationContext? mSynchronizationContext;
        private readonly object mLock = new();
        private DateTimeOffset mLastReport;

        private readonly CancellationTokenSource mDisposedCancellationSource = new();

        private TProgress? mPendingProgressReport = default;
        private Task? mPendingProgressReportTask = null;
    }
}
