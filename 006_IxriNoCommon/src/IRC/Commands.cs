/*
 * IRC protocol command verbs kept as constants, so the same spelling is used wherever messages are
 * built or matched.
 */
namespace IxriNo.Common.IRC
{
    /// <summary>
    ///     Defines constants for IRC command strings.
    /// </summary>
    public static class Commands
    {
        public const string cPass = "PASS";
        public const string cNick = "NICK";
        public const string cUser = "USER";
        public const string cServer = "SERVER";
        public const string cOper = "OPER";
        public const string cQuit = "QUIT";
        public const string cSquit = "SQUIT";
        public const string cJoin = "JOIN";
        public const string cPart = "PART";
        public const string cMode = "MODE";
        public const string cTopic = "TOPIC";
        public const string cNames = "NAMES";
        public const string cList = "LIST";
        /// <summary>
        /// PING and PONG form the keep-alive pair: a client answers a server PING with a PONG
        /// carrying the same token.
        /// </summary>
        public const string cPing = "PING";
        public const string cPong = "PONG";
        public const string cPrivmsg = "PRIVMSG";
    }
}
