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
        ///     The names the launcher (001) reads: a priority server asks for a login, and a server
        ///     without custom nicknames takes the account name.
        /// </summary>
        IsPriorityGameServer = RequiresIxriNoLogin,
        GameSpyAuthenticatedUseAccountName = DisableCustomNickname,

        /// <summary>
        ///     Read by the launcher (001): the nickname rule is not enforced. Nothing sets it yet.
        /// </summary>
        IsUnofficialGameServer = 1 << 3
    }
}
