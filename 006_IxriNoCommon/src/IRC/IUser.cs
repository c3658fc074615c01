namespace IxriNo.Common.IRC
{
    /// <summary>
    ///     Defines an IRC user.
    /// </summary>
    public interface IUser
    {
        /// <summary>
        /// The nickname can change during a session. The username is set at connect time.
        /// </summary>
        string Nickname { get; }

        string Username { get; }

        /// <summary>
        ///     Send a private message to the user and process the response.
        /// </summary>
        /// <param name="message">Message to send.</param>
        void SendMessage(string message);
    }
}
