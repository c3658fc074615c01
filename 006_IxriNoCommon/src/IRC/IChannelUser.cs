namespace IxriNo.Common.IRC
{
    /// <summary>
    ///     Defines a user within a channel.
    /// </summary>
    public interface IChannelUser
    {
        /// <summary>
        ///     Get the user object.
        /// </summary>
        IUser User { get; }

        /// <summary>
        ///     Get the channel the user is in.
        /// </summary>
        IChannel Channel { get; }

        /// <summary>
        ///     Get the user's level within the current channel.
        /// </summary>
        ChannelUserLevel UserLevel { get; }
    }
}
