using System;
using System.Collections.Generic;

namespace IxriNo.Common.IRC
{
    /// <summary>
    ///     Defines an IRC client.
    /// </summary>
    public interface IClient
    {
        /// <summary>
        /// True while a server connection is open.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        ///     Returns an <see cref="IUser" /> object representing the connected user to the server.
        /// </summary>
        IUser LocalUser { get; }

        IEnumerable<IChannel> JoinedChannels { get; }

        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChangedEvent;

        event EventHandler<ChannelStateChangedEventArgs> ChannelStateChangedEvent;

        event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;

        /// <summary>
        ///     Connect to an IRC server.
        /// </summary>
        /// <param name="server">Server address to connect to.</param>
        /// <param name="port">Port number to connect with.</param>
        /// <param name="nickname">Nickname to use.</param>
        /// <param name="username">Username to use.</param>
        /// <returns>True if the connection was successful, otherwise false.</returns>
        bool Connect(string server,
                     ushort port,
                     string nickname,
                     string username);

        /// <summary>
        ///     Ends the connection with the current server.
        /// </summary>
        void Disconnect();

        /// <summary>
        ///     Change the connected user's nickname.
        /// </summary>
        /// <param name="nickname">New nickname to request.</param>
        bool SetNickname(string nickname);

        /// <summary>
        ///     Join a channel.
        /// </summary>
        /// <param name="name">Name of the channel.</param>
        void JoinChannel(string name);

        /// <summary>
        ///     Part a channel.
        /// </summary>
        /// <param name="channel">The channel to part.</param>
        void PartChannel(IChannel channel);
    }
}
