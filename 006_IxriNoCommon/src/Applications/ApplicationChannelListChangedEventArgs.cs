/*
 * Carries the channel that was added or removed and which of the two happened. A null channel is
 * rejected. Application never passes None.
 */
using System;

namespace IxriNo.Common.Applications
{
    public class ApplicationChannelListChangedEventArgs : EventArgs
    {
        public ApplicationChannelListChangedEventArgs(IApplicationChannel channel, ChannelListChange change)
        {
            Channel = channel ?? throw new ArgumentNullException(nameof(channel));
            Change = change;
        }

        public IApplicationChannel Channel { get; }
        public ChannelListChange Change { get; }

        public enum ChannelListChange
        {
            None,
            ChannelAdded,
            ChannelRemoved,
        }
    }
}
