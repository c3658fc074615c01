/*
 * Internal pairing of a user with a channel and a mutable level there; Channel.AddUser creates
 * these and keeps them in its member list.
 */
namespace IxriNo.Common.IRC
{
    class ChannelUser : IChannelUser
    {
        public IUser User { get; private set; }

        public IChannel Channel { get; private set; }

        public ChannelUserLevel UserLevel { get; set; }

        public ChannelUser(IUser user, IChannel channel, ChannelUserLevel userLevel = ChannelUserLevel.None)
        {
            User = user;
            Channel = channel;
            UserLevel = userLevel;
        }
    }
}
