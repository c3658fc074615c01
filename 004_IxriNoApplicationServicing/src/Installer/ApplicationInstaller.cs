using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using IxriNo.ApplicationServicing.Manifest;
using IxriNo.Backend.Abstractions;
using IxriNo.Backend.Client;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.ApplicationServicing.Installer
{
    /// <summary>
    /// An <see cref="IInstaller"/> that can install or update an application
    /// </summary>
    public class ApplicationInstaller : IInstaller
    {
        /// <summary>
        /// An <see cref="IDiagnostics"/> that can be used to log diagnostic information
        /// </summary>
        private readonly IDiagnostics mDiagnostics;

        /// <summary>
        /// An <see cref="IPackageServerClient"/> that can be used to query the package server to get application manifest files
        /// </summary>
        private readonly IPackageServerClient mPackageClient;

        /// <summary>
        /// An <see cref="IInstallerActionFactory"/> that generates <see cref="IInstallerAction"/> instances from
        /// a manifest
        /// </summary>
        private readonly IInstallerActionFactory mInstallerActionFactory;

        /// <summary>
        /// The directory that the application will be installed on the target machine
        /// </summary>
        private readonly string mInstallDirectory;

        /// <summary>
        /// The <see cref="IApplicationChannel"/> that defines the application to install
        /// </summary>
        public IApplicationChannel ApplicationChannel { get; }

        /// <summary>
        /// The version of the application to be installed
        /// </summary>
        public Version ApplicationVersion { get; }

        /// <summary>
        /// The <see cref="IInstallerAction"/>s that define what actions will be performed to install the application
        /// </summary>
        public IReadOnlyList<IInstallerAction> Actions { get; private set; } = Array.Empty<IInstallerAction>();

        /// <summary>
        /// The <see cref="InstallerState"/> enum value representing the current state of the installer
        /// </summary>
        public InstallerState State { get; private set; }

        /// <summary>
        /// A message describing the current state of the installer, mainly for consumption by people
        /// </summary>
        public string? StateMessage { get; private set; }

        /// <summary>
        /// The percentage of the installation that is complete
        /// </summary>
        public double PercentComplete { get; private set; }

        /// <summary>
        /// The time that the installer started execution
        /// </summary>
        public DateTimeOffset? StartTime { get; private set; } = DateTimeOffset.MinValue;

        /// <summary>
        /// Occurs when the <see cref="State"/> property value changes
        /// </summary>
        public event EventHandler<InstallerStateChangedEventArgs>? StateChanged;

        /// <summary>
        /// Occurs when the <see cref="PercentComplete"/> property value changes
        /// </summary>
        public event EventHandler<InstallerProgressEventArgs>? ProgressUpdated;

        /// <summary>
        /// Occurs when an action's state property value changes
        /// </summary>
        public event EventHandler<InstallerActionStateChangedEventArgs>? ActionStateChanged;

        /// <summary>
        /// Occurs when an action's <see cref="IInstallerAction.PercentComplete"/> property value changes
        /// </summary>
        public event EventHandler<InstallerActionProgressEventArgs>? ActionProgressUpdated;

        /// <summary>
        /// Initialises a new <see cref="ApplicationInstaller"/> instance
        /// </summary>
        /// <param name="applicationChannel">
        /// The <see cref="IApplicationChannel"/> that defines the application to install
        /// </param>
        /// <param name="version">
        /// The version of the application to be installed
        /// </param>
        /// <param name="installDirectory">
        /// The directory that the application will be installed on the target machine
        /// </param>
        /// <param name="packageClient">
        /// An <see cref="IPackageServerClient"/> that can be used to query the package server to get application
        /// manifest files
        /// </param>
        /// <param name="installerActionFactory">
        /// An <see cref="IInstallerActionFactory"/> that generates <see cref="IInstallerAction"/> instances from
        /// a manifest
        /// </param>
        /// <param name="diagnostics">
        /// An <see cref="IDiagnostics"/> that can be used to log diagnostic information
        /// </param>
        public ApplicationInstaller(IApplicationChannel applicationChannel, Version version, string installDirectory,
            IPackageServerClient packageClient, IInstallerActionFactory installerActionFactory, IDiagnostics diagnostics)
        {
            // Whitespace is rejected here because every action builds its destination path from
            // this directory.
            if (string.IsNullOrWhiteSpace(installDirectory))
            {
                throw new ArgumentException($"'{nameof(installDirectory)}' cannot be null or whitespace", nameof(installDirectory));
            }

            ApplicationChannel = applicationChannel ?? throw new ArgumentNullException(nameof(applicationChannel));
            // The version is not null-checked; it is passed as given to the manifest request and
            // to each package that has no version of its own.
            ApplicationVersion = version;
            mInstallDirectory = installDirectory;
            mPackageClient = packageClient ?? throw new ArgumentNullException(nameof(packageClient));
            mInstallerActionFactory = installerActionFactory ?? throw new ArgumentNullException(nameof(installerActionFactory));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
        }

        /// <summary>
        /// Creates the installation plan by calculating a series of <see cref="IInstallerAction"/>s
        /// that represent the individual installation steps required to complete the installation
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that propagates notification that this operation should be canceled
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> to await asynchronous completion of the method
        /// </returns>
        public async Task CreatePlanAsync(CancellationToken cancellationToken)
        {
            // Checking and moving to Planning under one lock stops two concurrent callers from
            // both starting a plan.
            lock (mStateLock)
            {
                if (State != InstallerState.None)
                {
                    throw new InvalidOperationException($"{nameof(CreatePlanAsync)} can only be called when the installer state is '{InstallerState.None}' (currently '{State}')");
                }

                UpdateState(InstallerState.Planning);
            }

            try
            {
                // Download the manifest file
                var manifest = await DownloadManifestAsync(cancellationToken)
                    .ConfigureAwait(false);

                // Generate installer actions from the manifest
                Actions = GenerateActionsFromManifest(manifest);
                // Handlers are attached once, at planning time, so action events only reach the
                // installer's consumers for actions created by this plan.
                foreach (var action in Actions)
                {
                    action.StateChanged += InstallerAction_StateChanged;
                    action.ProgressUpdated += InstallerAction_ProgressUpdated;
                }

                // Set the state to ready for installation
                UpdateState(InstallerState.Ready);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                mDiagnostics.LogError($"Error occurred whilst generating installation plan for '{ApplicationChannel.ApplicationId}.{ApplicationChannel.ChannelId}' version '{ApplicationVersion}'",
                    ex);
                UpdateState(InstallerState.Failed);
                throw;
            }
        }

        /// <summary>
        /// Downloads the manifest file for the specified channel and version
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that propagates notification that this operation should be canceled
        /// </param>
        /// <returns>
        /// A <see cref="Task{T}"/> to await asynchronous completion of the method with the downloaded
        /// <see cref="IManifest"/> instance as a result value
        /// </returns>
        private async Task<IManifest> DownloadManifestAsync(CancellationToken cancellationToken)
        {
            var manifestXml = await mPackageClient.GetApplicationManifestXmlAsync(ApplicationChannel.ApplicationId,
                    ApplicationVersion, cancellationToken)
                .ConfigureAwait(false);

            var manifest = new ApplicationManifest(ApplicationChannel.ApplicationId, ApplicationVersion);

            // Only direct children of the root named "File" become files; other elements are
            // skipped without an error. A document with no root throws NullReferenceException.
            foreach (var fileElement in manifestXml.Root!.Elements())
            {
                if (fileElement.Name == "File")
                {
                    // NOTE: De-serialisation does not currently take into account if the XML schema is different
                    //       to what it was when the document was serialised
                    var filePath = fileElement.Attribute("name")?.Value;
                    var checksum = fileElement.Attribute("checksum")?.Value;
                    if (string.IsNullOrWhiteSpace(filePath) || string.IsNullOrWhiteSpace(checksum))
                    {
                        throw new InvalidOperationException("Expected a 'File' element within a manifest to contain both a name and checksum attribute");
                    }

                    // The file type is always the fixed text "unk"; the manifest XML does not
                    // supply it.
                    var file = new ManifestFile(filePath, "unk", checksum);
                    foreach (var package in ParsePackageElements(fileElement.Elements()))
                    {
                        file.AddPackage(package);
                    }

                    manifest.AddFile(file);
                }
            }

            return manifest;
        }

        /// <summary>
        /// Parses a collection of package elements and generates <see cref="IManifestPackage"/> instances
        /// </summary>
        /// <param name="packageElements">
        /// An <see cref="IEnumerable{T}"/> of <see cref="T:System.Xml.Linq.XElement"/> instances which define the package
        /// elements to be processed
        /// </param>
        /// <returns>
        /// An <see cref="IEnumerable{T}"/> of <see cref="IManifestPackage"/>s generated from the package elements
        /// </returns>
        private IEnumerable<IManifestPackage> ParsePackageElements(IEnumerable<XElement> packageElements)
        {
            // NOTE: De-serialisation does not currently take into account if the XML schema is different
            //       to what it was when the document was serialised
            foreach (var packageElement in packageElements)
            {
                // Child elements that are not named "Package" are skipped, so a file may end up
                // with no packages at all and then fails only later, when it is installed.
                if (packageElement.Name == "Package")
                {
                    var packageName = packageElement.Attribute("name")?.Value;
                    var toChecksum = packageElement.Attribute("toState")?.Value;
                    if (string.IsNullOrWhiteSpace(packageName) || string.IsNullOrWhiteSpace(toChecksum))
                    {
                        throw new InvalidOperationException("Expected a 'Package' element within a manifest to contain both a name and toState attribute");
                    }

                    var fromChecksum = packageElement.Attribute("fromState")?.Value;

                    var versionString = packageElement.Attribute("version")?.Value;
                    // Version.Parse throws FormatException on a malformed version attribute, which
                    // fails the whole plan.
                    var version = string.IsNullOrWhiteSpace(versionString) ? null : Version.Parse(versionString);

                    // A missing or blank fromState gives null, which marks the package as a clean
                    // install once FromChecksums comes out empty.
                    IReadOnlyList<string>? fromChecksums = string.IsNullOrWhiteSpace(fromChecksum)
                        ? null
                        : new[] { fromChecksum };

                    // A package without a type attribute is treated as a loose file and copied as
                    // is.
                    var packageType = packageElement.Attribute("type")?.Value ?? Generic.GenericPackageTypes.LooseFile;

                    // The channel's ApplicationId is passed in the sub-category position, so a
                    // package is fetched by category, application and version.
                    yield return new ManifestPackage(packageName, packageType, toChecksum, fromChecksums,
                        ApplicationChannel.Category, ApplicationChannel.ApplicationId, version ?? ApplicationVersion);
                }
            }
        }

        /// <summary>
        /// Parses a collection of packages and generates <see cref="IInstallerAction"/>s.
        /// </summary>
        /// <param name="manifest">
        /// The <see cref="IManifest"/> whose files define the installer actions to be generated
        /// </param>
        /// <returns>
        /// An <see cref="IReadOnlyList{T}"/> of <see cref="IInstallerAction"/> instances generated from the manifest
        /// files
        /// </returns>
        private IReadOnlyList<IInstallerAction> GenerateActionsFromManifest(IManifest manifest)
        {
            // Actions are kept in the manifest's file order, and execution follows that same
            // order.
            var actions = new List<IInstallerAction>(manifest.Files.Count);

            foreach (var file in manifest.Files)
            {
                actions.Add(mInstallerActionFactory.CreateInstallerAction(file));
            }

            return actions;
        }

        /// <summary>
        /// Executes the installer that was previously created by the <see cref="CreatePlanAsync"/> method.
        /// If the plan hasn't been created beforehand this method will call <see cref="CreatePlanAsync"/> first.
        /// </summary>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken"/> that propagates notification that this operation should be canceled
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> to await asynchronous completion of the method
        /// </returns>
        public async Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // StartTime is set on every call, before the state check, so even a rejected call
            // overwrites it.
            StartTime = DateTimeOffset.UtcNow;

            bool needToCreatePlan;
            lock (mStateLock)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (State != InstallerState.None && State != InstallerState.Ready)
                {
                    throw new InvalidOperationException($"{nameof(ExecuteAsync)} can only be called when the installer state is '{InstallerState.None}' or '{InstallerState.Ready}' (currently '{State}')");
                }

                // Only a fresh installer plans on demand; a Ready one reuses the plan it already
                // has.
                needToCreatePlan = State == InstallerState.None;
            }

            cancellationToken.ThrowIfCancellationRequested();
            if (needToCreatePlan)
            {
                await CreatePlanAsync(cancellationToken).ConfigureAwait(false);
            }

            cancellationToken.ThrowIfCancellationRequested();
            // Checking for Ready and moving to Installing under one lock stops two concurrent
            // callers from both running the actions.
            lock (mStateLock)
            {
                if (State != InstallerState.Ready)
                {
                    throw new InvalidOperationException($"{nameof(ExecuteAsync)} can only be called when the installer state is '{InstallerState.None}' or '{InstallerState.Ready}' (currently '{State}')");
                }

                UpdateState(InstallerState.Installing);
            }

            try
            {
                // Execute each action
                foreach (var action in Actions)
                {
                    // Actions run one at a time; the first failure stops the loop, and the actions
                    // after it stay Pending.
                    cancellationToken.ThrowIfCancellationRequested();
                    await action.ExecuteAsync(mInstallDirectory, cancellationToken)
                        .ConfigureAwait(false);
                }

                UpdateState(InstallerState.Completed);
            }
            catch (Exception ex)
            {
                // Cancellation still ends in Failed, unlike during planning, but it is not logged
                // as an error.
                if (!(ex is OperationCanceledException))
                {
                    mDiagnostics.LogError($"Error occurred whilst installing '{ApplicationChannel.ApplicationId}.{ApplicationChannel.ChannelId}' version '{ApplicationVersion}'",
                        ex);
                }

                UpdateState(InstallerState.Failed, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// An instance to serve as a critical section lock to coordinate modifications to the <see cref="State"/>
        /// property value
        /// </summary>
        private readonly object mStateLock = new object();

        /// <summary>
        /// Updates the state of the installer, descendant classes must use this method to set the state property
        /// </summary>
        /// <param name="state">
        /// The new state for the installer
        /// </param>
        /// <param name="message">
        /// An optional message to explain the state to by represented to users
        /// </param>
        protected void UpdateState(InstallerState state, string? message = null)
        {
            // The comparison and write happen under the same lock the planning check uses, and
            // handlers run while it is held, so a handler that blocks on another thread calling
            // into the installer can deadlock.
            lock (mStateLock)
            {
                // Ensure something has changed
                if (state != State || !string.Equals(message, StateMessage, StringComparison.Ordinal))
                {
                    var oldState = State;
                    State = state;
                    StateMessage = message;

                    NotifyStateChanged(oldState);
                }
            }
        }

        /// <summary>
        /// Updates the percentage complete of the installation, descendant
        /// classes must use this method to set the percentage property
        /// </summary>
        /// <param name="percentComplete">
        /// The percentage of the installation that is complete
        /// </param>
        protected void UpdatePercentComplete(double percentComplete)
        {
            PercentComplete = percentComplete;
            NotifyProgressUpdated();
        }

        /// <summary>
        /// Raises the <see cref="StateChanged"/> event indicating that the installer's state changed
        /// </summary>
        /// <param name="oldState">
        /// The <see cref="InstallerState"/> enum value representing the previous installer state
        /// </param>
        private void NotifyStateChanged(InstallerState oldState)
        {
            StateChanged?.Invoke(this, new InstallerStateChangedEventArgs { OldState = oldState, NewState = State });
        }

        /// <summary>
        /// Raises the <see cref="ProgressUpdated"/> event indicating that the installer's progress has been updated
        /// </summary>
        private void NotifyProgressUpdated()
        {
            // Totals are recomputed from every action on each notification; before planning,
            // Actions is empty and both sums are 0.
            ProgressUpdated?.Invoke(this, new InstallerProgressEventArgs(Actions.Sum(p => p.DownloadSize), Actions.Sum(p => p.DownloadedSize), PercentComplete));
        }

        /// <summary>
        /// Invokes the <see cref="ActionStateChanged"/> event to notify consumers that an installer action's state
        /// property value has changed
        /// </summary>
        /// <param name="sender">
        /// The <see cref="IInstallerAction"/> whose state changed
        /// </param>
        /// <param name="e">
        /// An <see cref="EventArgs"/> instance containing the event data
        /// </param>
        private void InstallerAction_StateChanged(object sender, InstallerActionStateChangedEventArgs e)
        {
            // The action's own event args are forwarded unchanged, so consumers identify the
            // action by e.Action, not by the sender.
            ActionStateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Invokes the <see cref="ActionProgressUpdated"/> event to notify consumers that an installer action's
        /// <see cref="IInstallerAction.PercentComplete"/> property value has changed
        /// </summary>
        /// <param name="sender">
        /// The <see cref="IInstallerAction"/> whose progress changed
        /// </param>
        /// <param name="e">
        /// An <see cref="EventArgs"/> instance containing the event data
        /// </param>
        private void InstallerAction_ProgressUpdated(object sender, InstallerActionProgressEventArgs e)
        {
            // The action's progress args are forwarded unchanged, with the installer as the
            // sender.
            ActionProgressUpdated?.Invoke(this, e);
        }
    }
}
