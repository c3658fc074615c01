using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace IxriNo.UIToolkit.Mvvm
{
    /// <summary>
    /// A button of an action list: its title, icon and tool tip, and the command it runs with its
    /// parameter.
    /// </summary>
    public class ActionViewModel : ViewModelBase
    {
        private ImageSource mIcon;

        /// <summary>
        /// The button's text.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// The button's icon, null until it has loaded or when there is none.
        /// </summary>
        public ImageSource Icon
        {
            get { return mIcon; }
            private set { SetProperty(ref mIcon, value); }
        }

        /// <summary>
        /// The command the button runs.
        /// </summary>
        public ICommand Command { get; }

        /// <summary>
        /// The parameter the command runs with.
        /// </summary>
        public object Parameter { get; }

        /// <summary>
        /// The button's tool tip.
        /// </summary>
        public string ToolTip { get; }

        /// <summary>
        /// An action without an icon.
        /// </summary>
        public ActionViewModel(string title, ICommand command, object parameter, string toolTip = null)
        {
            Title = title;
            Command = command;
            Parameter = parameter;
            ToolTip = toolTip;
        }

        /// <summary>
        /// An action whose icon is shown once <paramref name="icon"/> has loaded; a failed load
        /// leaves it without one.
        /// </summary>
        public ActionViewModel(string title, Task<ImageSource> icon, ICommand command, object parameter = null, string toolTip = null)
            : this(title, command, parameter, toolTip)
        {
            icon.ContinueWith(t => Icon = t.Result, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }
    }
}
