/*
 * Mutable event data naming the channel and the member who left it.
 */
using System;

namespace IxriNo.Common.IRC
{
    public class UserLeftChannelEventArgs : EventArgs
    {
        public IChannel Channel { get; set; }

        public IChannelUser User { get; set; }
    }
}
