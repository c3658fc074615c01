using System;
using System.Windows.Input;

namespace IxriNo.UIToolkit
{
    /// <summary>
    /// A command that runs a delegate, enabled while its can-execute delegate, if any, says so.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// Raised by <see cref="NotifyCanExecuteChanged"/>, on the caller's thread.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Run by <see cref="Execute"/> with the command parameter.
        /// </summary>
        public Action<object> ExecuteDelegate { get; set; }

        /// <summary>
        /// Asked by <see cref="CanExecute"/>; with none the command is always enabled.
        /// </summary>
        public Func<object, bool> CanExecuteDelegate { get; set; }

        /// <summary>
        /// For derived commands that set the delegates themselves.
        /// </summary>
        protected DelegateCommand()
        {
        }

        /// <summary>
        /// A command that is always enabled.
        /// </summary>
        public DelegateCommand(Action<object> executeDelegate) : this(executeDelegate, null)
        {
        }

        /// <summary>
        /// A command enabled while <paramref name="canExecuteDelegate"/> returns true.
        /// </summary>
        public DelegateCommand(Action<object> executeDelegate, Func<object, bool> canExecuteDelegate)
        {
            ExecuteDelegate = executeDelegate;
            CanExecuteDelegate = canExecuteDelegate;
        }

        /// <summary>
        /// Whether the command can run with the parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return CanExecuteDelegate == null || CanExecuteDelegate(parameter);
        }

        /// <summary>
        /// Runs the command; its can-execute state is left to the caller.
        /// </summary>
        public void Execute(object parameter)
        {
            ExecuteDelegate(parameter);
        }

        /// <summary>
        /// Tells bound controls to ask <see cref="CanExecute"/> again.
        /// </summary>
        public void NotifyCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
