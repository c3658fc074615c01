namespace IxriNo.Launcher.VoiceServer
{
    /// <summary>
    /// Defines the setting for what to do when joining the voice server
    /// </summary>
    public enum JoinVoiceServerMode
    {
        /// <summary>
        /// Always prompt the user
        /// </summary>
        AlwaysAsk,
        /// <summary>
        /// Always join
        /// </summary>
    	AlwaysJoin,
        /// <summary>
        /// Never join
        /// </summary>
    	NeverJoin,
        /// <summary>
        /// If we know it is installed
        /// </summary>
        AskIfInstalled,
    }
}
