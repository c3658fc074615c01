/*
 * Mutable event data naming the channel and the member who joined it.
 */
using System;

namespace IxriNo.Common.IRC
{
    public class UserJoinedChannelEventArgs : EventArgs
    {
        public IChannel Channel { get; set; }

        public IChannelUser User { get; set; }
    }
}
