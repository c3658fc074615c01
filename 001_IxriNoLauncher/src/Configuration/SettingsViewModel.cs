using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using IxriNo.Backend.Packages;
using IxriNo.UIToolkit;

namespace IxriNo.Launcher.Configuration
{
    /// <summary>
    /// Edits are held in these properties and only written to the settings objects in ExecuteSave.
    /// Cancel discards them.
    /// </summary>
    public class SettingsViewModel : WindowViewModelBase
    {
        /// <summary>The currently selected language.</summary>
        private LanguageViewModel mSelectedLanguage;

        /// <summary>Available languages provided to the launcher.</summary>
        private static readonly IReadOnlyList<string> cAvailableLanguages = new[]
        {
            "en-GB", "cs-CZ", "de-DE", "es-ES", "hr-HR", "ko-kr",
            "pl-pl", "ru-RU", "tr-TR", "zh-cn",
        };

        private readonly ILauncherSettings mLauncherSettings;
        private readonly IUserSettings mUserSettings;

        /// <summary>
        /// Gets the list of available languages.
        /// </summary>
        public IReadOnlyList<LanguageViewModel> AvailableLanguages { get; }

        /// <summary>
        /// Gets/sets the currently selected launcher language.
        /// </summary>
        public LanguageViewModel SelectedLanguage
        {
            get => mSelectedLanguage; set => SetProperty(ref mSelectedLanguage, value);
        }

        /// <summary>
        /// Gets/sets the app installation root directory (can be modified in the Settings dialog).
        /// </summary>
        public string AppInstallRootDirectoryPath { get; set; }

        /// <summary>
        /// Gets/sets the package cache directory path (can be modified in the Settings dialog).
        /// </summary>
        public string PackageCacheDirectoryPath { get; set; }

        /// <summary>
        /// Gets/sets whether or not diagnostics error reporting is enabled. The setting value itself is actually
        /// applied and saved to the user local settings when the user selects 'OK' on the dialog.
        /// </summary>
        public bool IsDiagnosticsErrorReportingEnabled { get; set; }

        /// <summary>
        /// Gets a command that saves the configuration changes. DataContext is the calling Window.
        /// </summary>
        public ICommand SaveCommand { get; }

        /// <summary>
        /// Gets a command that cancels the configuration dialog. DataContext is the calling Window.
        /// </summary>
        public ICommand CancelCommand { get; }

        /// <summary>
        /// Initialise the view model for presenting options to the user, in order to edit the launcher configuration.
        /// </summary>
        internal SettingsViewModel(ILauncherSettings launcherSettings, IUserSettings userSettings)
        {
            mLauncherSettings = launcherSettings ?? throw new ArgumentNullException("launcherSettings");
            mUserSettings = userSettings ?? throw new ArgumentNullException("userSettings");

            // Initialise available languages
            AvailableLanguages = new List<LanguageViewModel>(
                cAvailableLanguages.Select(LanguageViewModel.Create).Where(vm => vm != null));

            // Initialise selected language
            CultureInfo currentCulture = Localisation.Culture ?? Thread.CurrentThread.CurrentUICulture;
            // Culture names are compared ordinally, so the casing must match the CultureInfo.Name
            // form.
            SelectedLanguage = AvailableLanguages
                .FirstOrDefault(l => string.Equals(l.Culture.Name, currentCulture.Name, StringComparison.Ordinal));
            // If every language failed to resolve, SelectedLanguage stays null, and ExecuteSave
            // keeps the previously stored language.
            if (SelectedLanguage == null && AvailableLanguages.Count > 0)
            {
                // If the launcher culture is not recognized, use the first one available (default)
                SelectedLanguage = AvailableLanguages[0];
            }

            // Initialise remaining values
            AppInstallRootDirectoryPath = mLauncherSettings.AppInstallRootDirectoryPath;
            PackageCacheDirectoryPath = mLauncherSettings.PackageCacheDirectoryPath;
            // Error reporting is off unless the user has explicitly consented.
            IsDiagnosticsErrorReportingEnabled = mUserSettings.GetSetting("diagnostics:sendErrorReports", false);

            // Initialise commands (careful with parameter types; these are called in a DataContext relative to the sender)
            SaveCommand = new DelegateCommand(ExecuteSave);
            CancelCommand = new DelegateCommand(ExecuteCancel);
        }

        /// <summary>
        /// Save and close the configuration dialog windows. DataContext is the calling Window.
        /// </summary>
        private void ExecuteSave(object obj)
        {
            // Set culture from language options
            if (SelectedLanguage != null && !Equals(SelectedLanguage.Culture, Localisation.Culture))
            {
                // The culture is only reassigned when it actually changes, which avoids needless
                // re-localisation.
                Localisation.Culture = SelectedLanguage.Culture;
            }
            mUserSettings.SelectedLanguage = SelectedLanguage?.Culture.Name ?? mUserSettings.SelectedLanguage;

            // Set overridden install locations
            mLauncherSettings.PackageCacheDirectoryPath = PackageCacheDirectoryPath;
            // Both paths are written exactly as entered, with no validation or folder creation
            // here.
            mLauncherSettings.AppInstallRootDirectoryPath = AppInstallRootDirectoryPath;

            // Set user setting for diagnostics - consent to upload error data
            mUserSettings.SetSetting("diagnostics:sendErrorReports", IsDiagnosticsErrorReportingEnabled);

            // Really save the users selections
            mLauncherSettings.Save();
            // Both files are saved before the window closes, so a true dialog result means the
            // values were persisted.
            mUserSettings.Save();

            RequestCloseWindow(true);
        }

        /// <summary>
        /// Close the configuration dialog windows. DataContext is the calling Window.
        /// </summary>
        private void ExecuteCancel(object obj)
        {
            RequestCloseWindow(false);
        }
    }
}
