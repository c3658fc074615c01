namespace IxriNo.Common.GameServers
{
    /// <summary>
    ///     Defines a game server team.
    /// </summary>
    public interface IGameServerTeam
    {
        /// <summary>
        ///     Get the team name.
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     Get the team number, which the team's players carry.
        /// </summary>
        byte TeamNumber { get; }
    }
}
