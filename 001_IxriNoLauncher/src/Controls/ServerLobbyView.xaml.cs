/*
 * Hosts the server lobby, creating its own lobby view model tied to the control's dispatcher and
 * delaying that model's Initialise call until the control first has a nonzero width or height. The
 * typed DataContext property wraps the base one, so it yields null if an object of another type is
 * assigned.
 */
using System.Windows;
using System.Windows.Controls;
using IxriNo.Launcher.Lobby;

namespace IxriNo.Launcher.Controls
{
    public partial class ServerLobbyView : UserControl
    {
        /// <summary>
        /// Gets or sets the data context of this view.
        /// </summary>
        public new ServerLobbyViewModel DataContext
        {
            get { return base.DataContext as ServerLobbyViewModel; }
            set { base.DataContext = value; }
        }

        public ServerLobbyView()
        {
            DataContext = new ServerLobbyViewModel(Dispatcher);
            InitializeComponent();
            SizeChanged += ServerLobbyView_SizeChanged;
        }

        private void ServerLobbyView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only do this once, on the first page-by-page sizing
            if (ActualHeight > 0 || ActualWidth > 0)
            {
                if (!DataContext.IsInitialised)
                {
                    DataContext.Initialise();
                }
                // Unhooking the handler here means later resizes no longer run this check.
                SizeChanged -= ServerLobbyView_SizeChanged;
            }
        }
    }
}
