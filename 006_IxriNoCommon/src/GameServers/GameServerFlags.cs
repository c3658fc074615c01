using System;

namespace IxriNo.Common.GameServers
{
    /// <summary>
    ///     Defines a set of flags which are combined to determine behaviour of a game server instance.
    /// </summary>
    [Flags]
    public enum GameServerFlags
    {
        /// <summary>
        /// Flags combine with bitwise OR. For example, RequiresIxriNoLogin together with
        /// RequiresPassword has the value 5.
        /// </summary>
        None = 0,

        /// <summary>
        ///     If enabled, the server requires the user to be logged in.
        /// </summary>
        RequiresIxriNoLogin = 1 << 0,

        /// <summary>
        ///     If enabled, the server disables the custom nickname feature.
        /// </summary>
        DisableCustomNickname = 1 << 1,

        /// <summary>
        ///     If enabled, the server has a password restriction.
        /// </summary>
        RequiresPassword = 1 << 2,

        /// <summary>
        ///     Read by the launcher (001); nothing sets these yet.
        /// </summary>
        IsPriorityGameServer = 1 << 3,
        IsUnofficialGameServer = 1 << 4,
        GameSpyAuthenticatedUseAccountName = 1 << 5
    }
}
