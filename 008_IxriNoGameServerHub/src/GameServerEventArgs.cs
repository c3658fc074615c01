using System;

namespace IxriNo.GameServerHub
{
    /// <summary>
    /// Event arguments for events that refer to a game server.
    /// </summary>
    public class GameServerEventArgs : EventArgs
    {
        /// <summary>
        /// The identification GUID of the server to which this event refers.
        /// </summary>
        public Guid ServerId { get; set; }
    }
}
