namespace IxriNo.GameServerHub
{
    /// <summary>
    /// Event arguments for a change of a game server's status.
    /// </summary>
    public class GameServerStatusEventArgs : GameServerEventArgs
    {
        /// <summary>
        /// The updated server status.
        /// </summary>
        public IGameServerStatus Status { get; set; }
    }
}
