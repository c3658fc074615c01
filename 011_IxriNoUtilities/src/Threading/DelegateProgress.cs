using System;

namespace IxriNo.Utilities.Threading
{
    /// <summary> An implementation of <see cref="IProgress{T}"/> that reports to a delegate. </summary>
    /// <typeparam name="TProgress">   Type of the progress. </typeparam>
    public class DelegateProgress<TProgress> : IProgress<TProgress>
    {
        private readonly Action<TProgress> mDelegateAction;

        /// <summary> Initializes a new instance of the <see cref="DelegateProgress{TProgress}"/> class. </summary>
        /// <param name="delegateAction"> The delegate action. </param>
        /// <exception cref="ArgumentNullException"> Thrown when one or more required arguments are null. </exception>
        public DelegateProgress(Action<TProgress> delegateAction)
        {
            this.mDelegateAction = delegateAction ?? throw new ArgumentNullException(nameof(delegateAction));
        }

        /// <summary> Reports a progress update. </summary>
        /// <param name="value"> The value of the updated progress. </param>
        public void Report(TProgress value)
        {
            // The delegate runs on the thread that calls Report, and its exceptions reach that
            // caller.
            this.mDelegateAction(value);
        }
    }
}
