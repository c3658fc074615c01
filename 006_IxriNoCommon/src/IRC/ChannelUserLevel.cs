namespace IxriNo.Common.IRC
{
    /// <summary>
    ///     Describes the user levels held by a user within an IRC channel.
    /// </summary>
    public enum ChannelUserLevel
    {
        /// <summary>
        /// Levels go from lowest to highest, so they can be compared by order.
        /// </summary>
        None,
        Voiced,
        HalfOp,
        Op,
        Protected,
        Founder
    }
}
