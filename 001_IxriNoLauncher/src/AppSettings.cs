/*
 * Holds the launcher's per-user settings (nickname, always-update flag and voice server join
 * choice) and keeps each one in the current user's registry key. The constructor loads the stored
 * values through the property setters. Each setter raises PropertyChanged so bindings refresh,
 * then writes the new value back to the registry. One shared instance is resolved from the root
 * container. Nickname values must pass Validate_Nickname or the setter throws.
 */
using System;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Unity;

namespace IxriNo.Launcher
{
    public class AppSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Each value is stored in the registry as its int, so renumbering a member changes the
        /// meaning of choices already saved.
        /// </summary>
        public enum JoinVoiceServerChoiceValue
        {
            NO_INSTALL_PROMPT = -1,
            ALWAYS_ASK = 0,
            ALWAYS_JOIN = 1,
            NEVER_JOIN = 2
        }

        private string mNickname;
        private bool mAlwaysUpdateLauncher;
        private JoinVoiceServerChoiceValue mJoinVoiceServerChoice;

        private readonly Utilities.Registry.IRegistry mRegistry;
        private readonly Utilities.Environment.IApplicationPaths mApplicationPaths;
        private readonly Utilities.Diagnostics.IDiagnostics mDiagnostics;

        /// <summary>
        /// Resolved once when the type is first used, so App.RootContainer must already be set up
        /// by then.
        /// </summary>
        public static AppSettings Instance { get; } = App.RootContainer.Resolve<AppSettings>();

        public AppSettings(Utilities.Registry.IRegistry registry, Utilities.Environment.IApplicationPaths applicationPaths, Utilities.Diagnostics.IDiagnostics diagnostics)
        {
            mRegistry = registry ?? throw new ArgumentNullException(nameof(registry));
            mApplicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

            // Loading goes through the setters, so every value read is also written straight back
            // to the registry.
            try
            {
                // If the stored nickname fails validation, the setter throws and the catch below
                // runs. The two settings after it are then not read and keep their defaults: false
                // and ALWAYS_ASK, the enum's zero value.
                string nickname = mRegistry.ReadString(mApplicationPaths.CurrentUserRegistryKey, "Nickname");

                if (nickname != null)
                    Nickname = nickname;

                AlwaysUpdateLauncher = mRegistry.ReadDWordAsBool(mApplicationPaths.CurrentUserRegistryKey, "AlwaysUpdateLauncher", false).Value;
                // Any stored integer passes this cast, so a value such as 5 becomes an enum value
                // with no name.
                JoinVoiceServerChoice = (AppSettings.JoinVoiceServerChoiceValue)mRegistry.ReadDWord(mApplicationPaths.CurrentUserRegistryKey, "JoinVoiceServerChoice", (int)JoinVoiceServerChoiceValue.ALWAYS_ASK).Value;
            }
            catch (Exception ex)
            {
                mDiagnostics.LogError(ex);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Nickname
        {
            get => mNickname;
            set
            {
                // The check runs before assignment, so a rejected value leaves both the field and
                // the registry unchanged.
                if (!Validate_Nickname(value))
                    throw new FormatException("Nickname does not meet the required criteria");

                mNickname = value;
                // Listeners are notified before the registry write, so they see the new value even
                // if the write then throws.
                NotifyPropertyChanged("Nickname");
                mRegistry.WriteString(mApplicationPaths.CurrentUserRegistryKey, "Nickname", Nickname);
            }
        }

        public bool AlwaysUpdateLauncher
        {
            get => mAlwaysUpdateLauncher;
            set
            {
                mAlwaysUpdateLauncher = value;
                NotifyPropertyChanged("AlwaysUpdateLauncher");
                mRegistry.WriteDWord(mApplicationPaths.CurrentUserRegistryKey, "AlwaysUpdateLauncher", mAlwaysUpdateLauncher);
            }
        }

        public JoinVoiceServerChoiceValue JoinVoiceServerChoice
        {
            get => mJoinVoiceServerChoice;
            set
            {
                mJoinVoiceServerChoice = value;
                NotifyPropertyChanged("JoinVoiceServerChoice");
                mRegistry.WriteDWord(mApplicationPaths.CurrentUserRegistryKey, "JoinVoiceServerChoice", (int)mJoinVoiceServerChoice);
            }
        }

        private void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public static bool Validate_Nickname(string nickname)
        {
            // Needs at least 3 characters, each an ASCII letter of either case, a digit, "_", "-",
            // "[" or "]". There is no upper length limit. For example "ab" fails on length, "a b"
            // fails on the space, and "[X]-y" passes.
            return (nickname != null && nickname.Length >= 3 && Regex.IsMatch(nickname, "^[a-z0-9_\\-\\[\\]]+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
        }
    }
}
