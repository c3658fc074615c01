using System;
using System.IO;
using System.Text.RegularExpressions;
using IxriNo.Backend.Authentication;
using IxriNo.Launcher.VoiceServer;
using IxriNo.Utilities.Abstractions;
using IxriNo.Utilities.Configuration;
using IxriNo.Utilities.Environment;

namespace IxriNo.Launcher.Configuration
{
    /// <summary>
    /// Provides access to the launcher's configuration. Reads and persists local configuration settings
    /// (normally stored in the local application data directory, under Launcher/usersettings.json).
    /// </summary>
    class UserSettings : JsonSettingsFile, IUserSettings
    {
        /// <summary><para>Config setting path indicator for preferred language.</para></summary>
        private const string cSelectedLanguageSettingPath = "language";

        private const string cNicknameSettingPath = "nickname";

        /// <summary>
        /// A nickname may contain only ASCII letters in either case, digits, underscore, hyphen and
        /// square brackets.
        /// </summary>
        private static readonly Regex cValidNicknameRegex
            = new Regex("^[a-z0-9_\\-\\[\\]]+$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        private const string cJoinVoiceServerModeSettingPath = "joinVoiceServer";
        private const string cRefreshTokenSettingPath = "authentication:refreshToken";

        private readonly IApplicationPaths mPaths;

        /// <summary>
        /// Gets/sets the user's selected interface language. Returns null if the culture
        /// cannot be determined; callers can determine the preferred interface language
        /// using <see cref="IUserSettings.DetermineSelectedLanguage()" /> instead.
        /// </summary>
        public string SelectedLanguage
        {
            // Returns null when no language has been stored.
            get { return GetSetting<string>(cSelectedLanguageSettingPath, default(string)); }
            set { SetSetting(cSelectedLanguageSettingPath, value); }
        }

        /// <summary>
        /// <para>Gets/sets the user's selected nickname.</para>
        /// <para>
        /// The setter will throw a FormatException if an invalid nickname is provided. If the
        /// nickname is valid, <see cref="IsValidNickname(string)" /> will return true.
        /// </para>
        /// </summary>
        public string Nickname
        {
            get { return GetSetting<string>(cNicknameSettingPath, default(string)); }
            set
            {
                if (!IsValidNickname(value))
                {
                    // The value is validated before it is stored, so an invalid nickname is never
                    // persisted through this setter.
                    throw new FormatException("Nickname does not meet the required criteria");
                }
                SetSetting(cNicknameSettingPath, value);
            }
        }

        /// <summary>
        /// Determines whether the given nickname is valid according to known rules.
        /// </summary>
        public bool IsValidNickname(string nickname)
        {
            // Length must be between 3 and 40 characters inclusive. For example, "ab" is rejected
            // and "ab_" is accepted.
            return nickname != null
                && nickname.Length >= 3
                && nickname.Length <= 40
                && cValidNicknameRegex.IsMatch(nickname);
        }

        /// <summary>
        /// Gets/sets a value controlling whether the launcher should ask to join a voice server when a game server is selected.
        /// </summary>
        public JoinVoiceServerMode JoinVoiceServerMode
        {
            // Kept as its number: the settings file writes no enum values.
            get { return (JoinVoiceServerMode)GetSetting<int>(cJoinVoiceServerModeSettingPath, (int)JoinVoiceServerMode.AlwaysAsk); }
            // Storing AlwaysAsk removes the entry, since AlwaysAsk is what the getter returns when
            // the entry is absent.
            set { SetSettingOrDeleteIfDefault(cJoinVoiceServerModeSettingPath, (int)value, (int)JoinVoiceServerMode.AlwaysAsk); }
        }

        /// <summary>
        /// Gets/sets the authentication refresh token used to obtain access tokens.
        /// This setting is automatically saved.
        /// </summary>
        public string RefreshToken
        {
            get { return GetSetting<string>(cRefreshTokenSettingPath, default(string)); }
            set
            {
                // Assigning null removes the token entry. The file is saved immediately, so a
                // sign-out or token refresh is persisted even without an explicit Save.
                SetSettingOrDeleteIfDefault(cRefreshTokenSettingPath, value, default(string));
                Save();
            }
        }

        public UserSettings(IApplicationPaths paths, IFileIo fileIo)
            : base(fileIo)
        {
            mPaths = paths ?? throw new ArgumentNullException("paths");

            LoadSettings();
        }

        private string GetConfigFilePath()
        {
            // Store user-specific settings in the local data directory
            return Path.Combine(mPaths.CompanyLocalAppDataDirectory, "Launcher", "usersettings.json");
        }

        private void LoadSettings()
        {
            string path = GetConfigFilePath();
            TryLoadFromFile(path, false);
        }

        /// <inheritdoc />
        public override void Save()
        {
            string path = GetConfigFilePath();
            TrySaveToFile(path);
        }
    }
}
