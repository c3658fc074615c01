using System;

namespace IxriNo.UIToolkit
{
    /// <summary>
    /// Base of the view models of an <see cref="IxriNoWindow"/>: asks the window to close and
    /// hears when it has.
    /// </summary>
    public abstract class WindowViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Heard by the window showing this view model; carries the dialog result, if any.
        /// </summary>
        internal event Action<bool?> CloseWindowRequested;

        /// <summary>
        /// Asks the window to close.
        /// </summary>
        protected void RequestCloseWindow()
        {
            CloseWindowRequested?.Invoke(null);
        }

        /// <summary>
        /// Asks the dialog to close with the given result.
        /// </summary>
        protected void RequestCloseWindow(bool dialogResult)
        {
            CloseWindowRequested?.Invoke(dialogResult);
        }

        /// <summary>
        /// Called once the window showing this view model has closed.
        /// </summary>
        public virtual void OnWindowClosed(IxriNoWindow window)
        {
        }
    }
}
