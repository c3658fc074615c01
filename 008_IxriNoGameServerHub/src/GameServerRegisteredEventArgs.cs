using System;

namespace IxriNo.GameServerHub
{
    /// <summary>
    /// Event arguments for the registration of a game server.
    /// </summary>
    public class GameServerRegisteredEventArgs : EventArgs
    {
        /// <summary>
        /// Definition of the newly registered server.
        /// </summary>
        public IGameServerDefinition Definition { get; set; }
    }
}
