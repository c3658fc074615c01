/*
 * Holds one IRC channel's member list and raises join, leave and message events for it. Outgoing
 * text goes through the ClientBase passed in. The internal AddUser, RemoveUser and
 * NotifyMessageReceived update the list and raise events for callers inside the assembly. Adds and
 * removes change the list under mLock, while their events fire after the lock is released, so
 * handlers never run while it is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.Common.IRC
{
    public class Channel : IChannel
    {
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public event EventHandler<UserJoinedChannelEventArgs> UserJoined;

        public event EventHandler<UserLeftChannelEventArgs> UserLeft;

        public event EventHandler<UserChannelLevelChangedEventArgs> UserLevelChanged;

        public string Name { get; }

        /// <summary>
        /// Exposes the live backing list rather than a copy, so it reflects later joins and leaves.
        /// </summary>
        public IReadOnlyList<IChannelUser> Users => mUsers;

        public Channel(ClientBase client, string name)
        {
            mClient = client;
            mUsers = new List<ChannelUser>();
            Name = name;
        }

        public void SendMessage(string message)
        {
            // Builds a raw IRC line: for channel dev and text hi, PRIVMSG gets the parameters
            // "#dev :hi". The name is stored without the leading #.
            mClient.SendCommand("PRIVMSG", "#" + Name + " :" + message);
        }

        /// <summary>
        /// Matches nicknames case-sensitively with ordinal comparison; returns null when no member
        /// matches and throws for a null or blank nickname.
        /// </summary>
        internal IChannelUser FindChannelUser(string nickname)
        {
            if (String.IsNullOrWhiteSpace(nickname))
            {
                throw new ArgumentException("nickname must not be null or empty", nameof(nickname));
            }

            return Users.FirstOrDefault(u => u.User.Nickname.Equals(nickname, StringComparison.Ordinal));
        }

        internal IChannelUser AddUser(IUser user, ChannelUserLevel userLevel = ChannelUserLevel.None)
        {
            ChannelUser channelUser;
            lock (mLock)
            {
                // Duplicates are detected by IUser reference, not by nickname, so a second call
                // with the same user object throws.
                if (mUsers.Any(u => u.User == user))
                {
                    throw new InvalidOperationException("User already added to channel");
                }

                channelUser = new ChannelUser(user, this, userLevel);
                mUsers.Add(channelUser);
            }

            // Raised outside the lock so event handlers cannot hold up other joins or leaves.
            NotifyUserJoined(channelUser);
            return channelUser;
        }

        internal void RemoveUser(IChannelUser channelUser)
        {
            if (channelUser == null)
            {
                throw new ArgumentNullException(nameof(channelUser));
            }

            lock (mLock)
            {
                // A member of another channel or another IChannelUser implementation is ignored
                // silently, and no UserLeft event fires.
                if (!(channelUser is ChannelUser castChannelUser) || !mUsers.Contains(castChannelUser))
                {
                    return;
                }

                mUsers.Remove(castChannelUser);
            }

            NotifyUserLeft(channelUser);
        }

        internal void NotifyMessageReceived(string message, IChannelUser sender)
        {
            // sender must be non-null because its User is read to build the event arguments.
            MessageReceived?.Invoke(this, new MessageReceivedEventArgs(sender.User, this, message));
        }

        private void NotifyUserJoined(IChannelUser user)
        {
            UserJoined?.Invoke(this, new UserJoinedChannelEventArgs {Channel = this, User = user});
        }

        private void NotifyUserLeft(IChannelUser user)
        {
            UserLeft?.Invoke(this, new UserLeftChannelEventArgs {Channel = this, User = user});
        }

        private void NotifyUserLevelChanged(IChannelUser user, ChannelUserLevel oldLevel)
        {
            UserLevelChanged?.Invoke(this, new UserChannelLevelChangedEventArgs {Channel = this, User = user, OldLevel = oldLevel});
        }

        readonly ClientBase mClient;
        List<ChannelUser> mUsers;
        /// <summary>
        /// Guards mUsers during add and remove.
        /// </summary>
        readonly object mLock = new object();
    }
}
