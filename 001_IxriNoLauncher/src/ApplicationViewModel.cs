/*
 * Wraps one application for display, exposing its name, channel count and whether any installed
 * channel is out of date, and derives a colour and an icon from the application's data. The
 * constructor reads the "colour" extended value, starts an asynchronous icon load that sets Icon
 * when it completes, and subscribes to channel state changes so UpdateAvailableForAnyChannel is
 * re-announced. Channel additions and removals are tracked through ChannelListChanged. Dispose
 * detaches the weak handlers from the channels present at that time. Two instances are equal when
 * their applications share an Id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using IxriNo.Backend.Packages;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Common.Applications;
using IxriNo.UIToolkit;
using IxriNo.UIToolkit.Media;

namespace IxriNo.Launcher
{
    public class ApplicationViewModel : ViewModelBase, IDisposable, IEquatable<ApplicationViewModel>
    {
        #region Fields
        internal IApplication Application { get; }
        private readonly IImageLoader mImageLoader;
        private readonly IDiagnostics mDiagnostics;

        /// <summary>
        /// Null until the icon load finishes; stays null if the package fails to load or is not an
        /// Icon.
        /// </summary>
        private ImageSource mIcon = null;
        #endregion

        #region Properties
        public string Name
        {
            get { return Application.Name; }
        }

        public ImageSource Icon
        {
            get { return mIcon; }
            set { SetProperty(ref mIcon, value); }
        }

        public int NumberOfAvailableChannels
        {
            get { return Application.Channels.Count; }
        }

        public bool UpdateAvailableForAnyChannel
        {
            // True when at least one channel is installed but not up to date; uninstalled channels
            // never count, and an empty channel list gives false.
            get { return Application.Channels.Any(c => c.IsInstalled && !c.IsUpToDate); }
        }

        /// <summary>
        /// Get-only, so only the constructor can replace the SlateGray default.
        /// </summary>
        public Color Colour { get; } = Colors.SlateGray;
        #endregion

        #region Constructors
        public ApplicationViewModel(IApplication application, IImageLoader imageLoader, IDiagnostics diagnostics)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
            mImageLoader = imageLoader ?? throw new ArgumentNullException(nameof(imageLoader));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

            // A missing value keeps SlateGray; a string ColorConverter understands, such as
            // "#FF0000" for red, replaces it, and an unparseable one is logged and the default
            // stays.
            var colourHash = Application.GetExtendedDataValue("colour");
            if (colourHash != null)
            {
                try
                {
                    Colour = (Color)ColorConverter.ConvertFromString(colourHash);
                }
                catch (Exception ex)
                {
                    mDiagnostics.LogError($"Failed to convert colour hash {colourHash} to colour object for application {Application.Name}", ex);
                }
            }

            // Requests a package named after the application Id with an .ico suffix; the icon is
            // built only when loading succeeds and the resource is a System.Drawing.Icon.
            Resource.Load(new Package($"{Application.Id}.ico", Application.Category, Application.Id), 
                (bSuccess, resource, userState) =>
                {
                    if (bSuccess)
                    {
                        if (resource.ResourceObject is System.Drawing.Icon img)
                        {
                            mImageLoader.FromIconAsync(img, true).ContinueWith(
                                t =>
                                {
                                    // A faulted task carries an AggregateException, so its inner
                                    // exception is logged when present; the continuation runs on
                                    // the scheduler that was current when ContinueWith was called.
                                    if (t.IsFaulted)
                                    {
                                        mDiagnostics.LogWarning($"Failed to load icon for application {Application.Id}", t.Exception?.InnerException ?? t.Exception);
                                    }
                                    else
                                    {
                                        Icon = t.Result;
                                    }
                                },
                                CancellationToken.None,
                                TaskContinuationOptions.DenyChildAttach,
                                TaskScheduler.Current);
                        }
                    }
                });

            Application.ChannelListChanged += Application_ChannelListChanged;
            foreach (var channel in Application.Channels)
            {
                // Weak handlers mean a channel's event does not keep this view model alive;
                // channels added later are subscribed directly in Application_ChannelListChanged.
                WeakEventManager<IApplicationChannel, System.EventArgs>.AddHandler(
                    channel, nameof(IApplicationChannel.StateChanged), ApplicationChannel_StateChanged);
            }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(disposeManaged: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only channels currently in the list are detached; with disposeManaged false nothing
        /// happens.
        /// </summary>
        protected virtual void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                foreach (var channel in Application.Channels)
                {
                    WeakEventManager<IApplicationChannel, System.EventArgs>.RemoveHandler(
                        channel, nameof(IApplicationChannel.StateChanged), ApplicationChannel_StateChanged);
                }
            }
        }
        #endregion

        #region Event Handlers
        private void Application_ChannelListChanged(object sender, System.EventArgs e)
        {
            // Event arguments of any other type are ignored.
            if (!(e is ApplicationChannelListChangedEventArgs args)) return;

            if (args.Change == ApplicationChannelListChangedEventArgs.ChannelListChange.ChannelAdded)
            {
                args.Channel.StateChanged += ApplicationChannel_StateChanged;
            }
            else if (args.Change == ApplicationChannelListChangedEventArgs.ChannelListChange.ChannelRemoved)
            {
                args.Channel.StateChanged -= ApplicationChannel_StateChanged;
            }
        }

        private void ApplicationChannel_StateChanged(object sender, System.EventArgs e)
        {
            // Any channel state change may alter the flag, so it is re-announced and bindings
            // re-read it.
            NotifyPropertyChanged(nameof(UpdateAvailableForAnyChannel));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ApplicationViewModel);
        }

        public override int GetHashCode()
        {
            return Application?.GetHashCode() ?? 0;
        }

        public bool Equals(ApplicationViewModel other)
        {
            if (other is null)
            {
                return false;
            }
            // The == operator is not overloaded in this class, so this is a reference check.
            if (other == this)
            {
                return true;
            }
            // Instances wrapping different application objects with the same Id are equal.
            return Application.Id == other.Application.Id;
        }
        #endregion
    }
}
