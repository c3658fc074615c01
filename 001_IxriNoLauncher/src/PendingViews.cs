// Until issue 9 writes their XAML views, these code-behinds have no generated InitializeComponent:
// each declaration below stands in for it, and the compiler drops the call. Delete a class's line
// when its .xaml is added (the generated method then clashes with it).
namespace IxriNo.Launcher.Configuration
{
    partial class SettingsDialog { partial void InitializeComponent(); }
}

namespace IxriNo.Launcher.Controls
{
    partial class ServerLobbyView { partial void InitializeComponent(); }
}

namespace IxriNo.Launcher.Dialogs
{
    partial class ChangeNicknameDialog { partial void InitializeComponent(); }
    partial class DiagnosticsOptInDialog { partial void InitializeComponent(); }
    partial class GameSettingsDialog { partial void InitializeComponent(); }
    partial class GameVersionInstallerDialog { partial void InitializeComponent(); }
    partial class ImportApplicationChannelDialog { partial void InitializeComponent(); }
    partial class Splash { partial void InitializeComponent(); }
}

namespace IxriNo.Launcher.Pages.Community
{
    partial class CommunityView { partial void InitializeComponent(); }
}

namespace IxriNo.Launcher.Pages.ServerBrowser
{
    partial class ServerBrowserView { partial void InitializeComponent(); }
}

namespace IxriNo.Launcher.VoiceServer
{
    partial class JoinVoiceServerDialog { partial void InitializeComponent(); }
}
