/*
 * Declares the window mode choices and the user settings contract: language, nickname with a
 * validity check, voice server join mode, plus settings access and token persistence.
 */
using IxriNo.Backend.Authentication;
using IxriNo.Utilities.Configuration;

namespace IxriNo.Launcher {
    public enum WindowMode {
        Windowed,
        Fullscreen,
        Borderless
    }
}

namespace IxriNo.Launcher.Configuration {
    public interface IUserSettings : ISettingsApi, ITokenPersistence {
        string SelectedLanguage { get; set; }
        string Nickname { get; set; }
        VoiceServer.JoinVoiceServerMode JoinVoiceServerMode { get; set; }
        bool IsValidNickname(string nickname);
    }
}
