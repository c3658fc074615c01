namespace IxriNo.Common.IRC
{
    /// <summary>
    ///     Defines constants for IRC numeric reply codes.
    /// </summary>
    public static class Replies
    {
        /// <summary>
        /// These are numeric reply codes, compared as strings against the command field of a server
        /// line.
        /// </summary>
        public const string RPL_WELCOME = "001";
        public const string RPL_NAMES = "353";
        public const string RPL_ENDOFNAMES = "366";
        public const string ERR_NICKNAMEINUSE = "433";
    }
}
