using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IxriNo.Backend.Authentication;
using IxriNo.Backend.Client;
using static IxriNo.Backend.DataContracts.GetApplications;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Common.Applications
{
    /// <summary>
    ///     Contains a list of <see cref="Application" /> instances.  Provides methods and functions to retrieve/refresh
    ///     the list.
    /// </summary>
    public sealed class ApplicationsModel : IApplicationsModel, IDisposable
    {
        public event EventHandler<ApplicationsUpdatedEventArgs> ApplicationsUpdated;

        public string TypeFilter { get; set; }

        public IReadOnlyList<Application> Applications { get; private set; } = Array.Empty<Application>();

        /// <summary>
        ///     Wrap around the <see cref="Applications" /> list to allow atomic operations to be performed.
        /// </summary>
        private readonly object mLock = new object();
        private readonly object mRefreshLock = new object();

        private readonly ILauncherBackendClient mBackendClient;
        private readonly IAuthenticationModel mAuthenticationModel;
        private readonly IApplicationChannelFactory mApplicationChannelFactory;
        private readonly IDiagnostics mDiagnostics;

        /// <summary>
        ///     Responsible for refreshing data from the ixriNo backend periodically.
        /// </summary>
        /// <seealso cref="cRefreshInterval" />
        /// <seealso cref="RefreshAsync" />
        private readonly Timer mRefreshTimer;

        private static readonly TimeSpan cRefreshInterval = TimeSpan.FromMinutes(10);

        private CancellationTokenSource mRefreshCancellationSource;

        /// <summary>
        ///     Initialises a new instance of <see cref="ApplicationsModel" />.
        /// </summary>
        /// <param name="backendClient">
        ///     The <see cref="ILauncherBackendClient" /> object to use when polling for available
        ///     applications.
        /// </param>
        /// <param name="authenticationModel">
        ///     The <see cref="IAuthenticationModel" /> object to observe for events which should
        ///     instigate a refresh of the application list.
        /// </param>
        /// <param name="applicationChannelFactory">The factory used to create application channels.</param>
        /// <param name="diagnostics">The diagnostics object used for logging.</param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if any of the parameters are null.
        /// </exception>
        public ApplicationsModel(
            ILauncherBackendClient backendClient,
            IAuthenticationModel authenticationModel,
            IApplicationChannelFactory applicationChannelFactory,
            IDiagnostics diagnostics)
        {
            mBackendClient = backendClient ?? throw new ArgumentNullException(nameof(backendClient));
            mAuthenticationModel = authenticationModel ?? throw new ArgumentNullException(nameof(authenticationModel));
            mApplicationChannelFactory = applicationChannelFactory ?? throw new ArgumentNullException(nameof(applicationChannelFactory));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

            mAuthenticationModel.AuthenticationStateChangedEvent += AuthenticationModel_AuthenticationStateChangedEvent;
            // The timer is created stopped; InitialiseAsync starts it. Each tick cancels any
            // refresh still in flight and starts a new one.
            mRefreshTimer = new Timer(o =>
                                      {
                                          BeginRefresh();
                                      });
        }

        /// <summary>
        ///     Initialise the model which will make the initial call to the services to build the list of applications.
        /// </summary>
        /// <returns>A <see cref="Task" /> object.</returns>
        /// <remarks>
        ///     This method is required instead of putting the initialisation logic into the constructor as the object
        ///     construction should be quick as possible (which would otherwise be held back waiting for the initial network
        ///     calls to
        ///     complete.  The expectation is that the model will be initialised much later after the main application UI has
        ///     become
        ///     responsive and loaded.
        /// </remarks>
        public async Task InitialiseAsync()
        {
            try
            {
                // Called with no token, so a refresh started by BeginRefresh cannot cancel this
                // first one.
                await RefreshAsync()
                   .ConfigureAwait(false);
            }
            catch
            {
                // Nothing intentionally, we'll try again later.
            }

            // The timer starts only after the first refresh has finished or failed, so the first
            // tick cannot overlap it. The first tick comes 10 minutes later, then every 10
            // minutes.
            mRefreshTimer?.Change(cRefreshInterval,
                                  cRefreshInterval);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Detach event handlers
            mAuthenticationModel.AuthenticationStateChangedEvent -= AuthenticationModel_AuthenticationStateChangedEvent;

            // Cancelled timed refreshing and dispose of resources
            mRefreshTimer?.Dispose();
            // Cancel comes before Dispose so a refresh still running sees the cancellation. The
            // timer is disposed first so that no tick can create a new source after this one is
            // gone.
            mRefreshCancellationSource?.Cancel();
            mRefreshCancellationSource?.Dispose();
        }

        /// <summary>
        ///     Begin a new task which will refresh the model.
        ///     Cancels currently executed refreshes.
        /// </summary>
        private void BeginRefresh()
        {
            CancellationToken ct;

            // The swap is locked so that a timer tick and a login or logout event cannot both keep
            // a live source. The earlier refresh is cancelled and only the newest one holds a live
            // token.
            lock (mRefreshLock)
            {
                mRefreshCancellationSource?.Cancel();
                mRefreshCancellationSource = new CancellationTokenSource();
                ct = mRefreshCancellationSource.Token;
            }

            // The task is not awaited. RefreshAsync catches every exception itself, so this
            // continuation runs only if UpdateModel's event handlers or code outside those catches
            // throw.
            RefreshAsync(ct)
               .ContinueWith(t => mDiagnostics.LogError($"An error occurred during a refresh of {GetType().Name}",
                                                        t.Exception),
                             CancellationToken.None,
                             TaskContinuationOptions.OnlyOnFaulted,
                             TaskScheduler.Default);
        }

        /// <summary>
        ///     Refresh the list of applications.
        /// </summary>
        /// <param name="ct">
        ///     Optional <see cref="CancellationToken" /> to propagate notification that the operation
        ///     should be cancelled.
        /// </param>
        /// <returns>A <see cref="Task" /> object.</returns>
        private async Task RefreshAsync(CancellationToken ct = default)
        {
            try
            {
                // TypeFilter is read without a lock. A change to it takes effect on the next
                // refresh.
                IReadOnlyList<ApplicationDetails> applicationDetails = await mBackendClient.GetApplicationsAsync(TypeFilter, ct)
                                                                                           .ConfigureAwait(false);
                // If this refresh was cancelled after the download finished, its results are still
                // applied. Two refreshes can reach UpdateModel one after the other, and mLock
                // keeps them in series.
                UpdateModel(applicationDetails);
            }
            catch (OperationCanceledException)
            {
                // Lifetime was cancelled
            }
            catch (WebException e)
            {
                mDiagnostics.LogWarning("Failed to download applications list",
                                        e);
            }
            catch (Exception e)
            {
                mDiagnostics.LogError("An unexpected error occurred whilst downloading the applications list",
                                      e);
            }
        }

        /// <summary>
        ///     Update the model with the latest <see cref="ApplicationDetails" />
        /// </summary>
        /// <param name="applicationDetails">An <see cref="IReadOnlyList{T}" /> of <see cref="ApplicationDetails" /> objects.</param>
        private void UpdateModel(IReadOnlyList<ApplicationDetails> applicationDetails)
        {
            // Existing Application instances are kept and updated in place when Id, Category and
            // Type all match, so subscribers keep their references. Applications the backend no
            // longer returns are dropped.
            lock (mLock)
            {
                List<Application> updatedApplications = new List<Application>();

                foreach (ApplicationDetails details in applicationDetails)
                {
                    // The lookup goes against the list published by the previous refresh. If the
                    // backend returns two entries with the same key, both resolve to the same
                    // instance and it appears twice.
                    Application application = GetApplication(details.ID, details.Category, details.Type);

                    // Add a new application if one doesn't already exist
                    if (application == null)
                    {
                        application = new Application(details.ID, details.Name, details.Category, details.Type, mApplicationChannelFactory);
                    }

                    updatedApplications.Add(application);
                    UpdateApplication(application, details);
                }

                // A new list is assigned instead of mutating the old one, so readers outside the
                // lock never see a half-built list. The order is by Name using the default
                // comparer.
                this.Applications = updatedApplications.OrderBy(a => a.Name)
                                                       .ToList();
            }

            // Notify that the model has been updated
            NotifyApplicationsListUpdated();
        }

        private Application GetApplication(string id, string category, string type)
        {
            return Applications.FirstOrDefault(a => a.Id == id && a.Category == category && a.Type == type);
        }

        private static void UpdateApplication(Application app, ApplicationDetails details)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            app.Name = details.Name;
            app.StudioId = details.StudioID;

            // Extended data values
            // Wipe any currently stored values
            app.ClearExtendedDataValues();

            // Add new values
            if (details.ExtendedData != null)
            {
                foreach (ApplicationExtendedData extendedData in details.ExtendedData)
                {
                    app.SetExtendedDataValue(extendedData.Name,
                                             extendedData.Value);
                }
            }

            // Update available channel versions
            foreach (ApplicationChannelDetails channelDetails in details.Channels)
            {
                // Validate version
                Version version;

                if (Version.TryParse(channelDetails.CurrentVersion,
                                     out version))
                {
                    if (version <= new Version(0, 0, 0, 0))
                    {
                        continue;
                    }

                    // Look for an existing channel, if none is found one is added to the application
                    IApplicationChannel channel = app.Channels.FirstOrDefault(c => c.Id == channelDetails.ID);

                    if (channel == null)
                    {
                        channel = app.AddChannel(channelDetails.ID,
                                                 channelDetails.Name);

                        // AddChannel may return null, for example when the channel factory does
                        // not support the application type. Such a channel is skipped.
                        if (channel == null)
                        {
                            // Something's gone wrong somewhere
                            continue;
                        }
                    }

                    // Clear any extended data values
                    if (channel is ApplicationChannelBase a)
                    {
                        // Wipe any currently stored values
                        a.ClearExtendedDataValues();

                        // Add new values
                        if (channelDetails.ExtendedData != null)
                        {
                            foreach (ApplicationExtendedData extendedData in channelDetails.ExtendedData)
                            {
                                a.SetExtendedDataValue(extendedData.Name,
                                                       extendedData.Value);
                            }
                        }
                    }

                    // Update local channel metadata
                    channel.UserLevel = Backend.Authentication.UserLevels.StringToUserLevel(channelDetails.UserLevel);
                    // CurrentVersion is set before EvaluateInstallationState because that
                    // evaluation compares against it.
                    channel.CurrentVersion = version;
                    channel.EvaluateInstallationState();
                }
            }

            // Remove any orphaned channels
            foreach (IApplicationChannel channel in app.Channels.Where(c => !details.Channels.Select(dc => dc.ID).Contains(c.Id)).ToList())
            {
                app.RemoveChannel(channel);
            }

            // ToDictionary throws on duplicate link names, and RefreshAsync then logs that as an
            // unexpected error, which aborts the whole update.
            var webLinks = details.WebLinks?.ToDictionary(wl => wl.Name,
                                                          wl => wl.URI) ?? new Dictionary<string, Uri>();

            app.UpdateWebLinks(webLinks);
        }

        /// <summary>
        ///     Handler for when the authentication state is changed on the <see cref="mAuthenticationModel" />
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">An <see cref="AuthenticationStateChangedEventArgs" /> object.</param>
        private void AuthenticationModel_AuthenticationStateChangedEvent(object sender,
                                                                         EventArgs e)
        {
            // Any other EventArgs type is logged and ignored, so no refresh happens.
            if (!(e is AuthenticationStateChangedEventArgs args))
            {
                mDiagnostics.LogError(new Exception($"Event args were not of expected type {nameof(AuthenticationStateChangedEventArgs)}"));
                return;
            }

            // Refresh in response to login or logout.
            if (args.StateChange == AuthenticationStateChange.Authenticated || args.StateChange == AuthenticationStateChange.Deauthenticated)
            {
                BeginRefresh();
            }
        }

        /// <summary>
        ///     Issue the <see cref="ApplicationsUpdated" /> event.
        /// </summary>
        private void NotifyApplicationsListUpdated()
        {
            ApplicationsUpdated?.Invoke(this,
                                        new ApplicationsUpdatedEventArgs());
        }
    }
}
