using System;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher
{
    /// <summary>
    /// Encapsulates filtering by game for the server browser.
    /// </summary>
    public class ServerBrowserGameFilterViewModel : ViewModelBase
    {
        /// <summary>
        /// The application being filtered.
        /// </summary>
        public ApplicationViewModel Application { get; }

        /// <summary>
        /// If true, show this game in the server browser view.
        /// </summary>
        public bool ShouldBeShown { get => mShouldBeShown; set => SetProperty(ref mShouldBeShown, value, NotifyShouldBeShownChanged); }
        /// <summary>
        /// Every game is shown until the user turns it off.
        /// </summary>
        private bool mShouldBeShown = true;

        public event EventHandler ShouldBeShownChanged;

        public ServerBrowserGameFilterViewModel(ApplicationViewModel application)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
        }

        private void NotifyShouldBeShownChanged()
        {
            ShouldBeShownChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
