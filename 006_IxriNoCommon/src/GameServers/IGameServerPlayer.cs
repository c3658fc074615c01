namespace IxriNo.Common.GameServers
{
    /// <summary>
    ///     Defines a player connected to a gameserver.
    /// </summary>
    public interface IGameServerPlayer
    {
        /// <summary>
        ///     Get the player nickname.
        /// </summary>
        string Nickname { get; }

        /// <summary>
        ///     Get the player score.
        /// </summary>
        int Score { get; }

        /// <summary>
        ///     Get the team number for the player.
        /// </summary>
        int TeamNumber { get; }
    }
}
