using System;
using System.Collections.Generic;

namespace IxriNo.Common.IRC
{
    public interface IChannel
    {
        /// <summary>
        ///     Get the name of the current channel.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The users currently in the channel together with their levels.
        /// </summary>
        IReadOnlyList<IChannelUser> Users { get; }

        event EventHandler<MessageReceivedEventArgs> MessageReceived;

        event EventHandler<UserJoinedChannelEventArgs> UserJoined;

        event EventHandler<UserLeftChannelEventArgs> UserLeft;

        event EventHandler<UserChannelLevelChangedEventArgs> UserLevelChanged;

        /// <summary>
        ///     Send a message to the channel and process the response.
        /// </summary>
        /// <param name="message">Message to send.</param>
        void SendMessage(string message);
    }
}
