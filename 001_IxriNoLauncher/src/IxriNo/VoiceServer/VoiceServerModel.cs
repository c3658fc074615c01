using System;

namespace IxriNo.VoiceServer
{
    /// <summary>
    /// A voice server the launcher can offer to join, together with the client that is needed to
    /// join it.
    /// </summary>
    public abstract class VoiceServerModel
    {
        public abstract string Type { get; }
        public abstract string Server { get; }

        public abstract Uri ClientDownloadUri { get; }

        /// <summary>
        /// Returns true if the client is detected to be installed.
        /// </summary>
        public abstract bool IsClientInstalled { get; }

        /// <summary>
        /// Try to connect to the voice server. Returns true if successful.
        /// </summary>
        public abstract bool Connect(string nickname);
    }
}
