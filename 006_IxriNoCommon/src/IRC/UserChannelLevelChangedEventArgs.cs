/*
 * Mutable event data naming the channel, the member whose level changed and the level it had
 * before.
 */
using System;

namespace IxriNo.Common.IRC
{
    public class UserChannelLevelChangedEventArgs : EventArgs
    {
        public IChannel Channel { get; set; }

        public IChannelUser User { get; set; }

        public ChannelUserLevel OldLevel { get; set; }
    }
}
