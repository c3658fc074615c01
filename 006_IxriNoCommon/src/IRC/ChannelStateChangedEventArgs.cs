/*
 * Immutable event arguments carrying a channel, the kind of change (joined, parted, kicked or
 * banned) and a message, all fixed at construction.
 */
using System;

namespace IxriNo.Common.IRC
{
    public class ChannelStateChangedEventArgs : EventArgs
    {
        public enum StateChangeType
        {
            Joined = 0,
            Parted,
            Kicked,
            Banned
        }

        public IChannel Channel { get; }

        public StateChangeType StateChange { get; }

        public string Message { get; }

        public ChannelStateChangedEventArgs(IChannel channel, StateChangeType stateChange, string message)
        {
            Channel = channel;
            StateChange = stateChange;
            Message = message;
        }
    }
}
