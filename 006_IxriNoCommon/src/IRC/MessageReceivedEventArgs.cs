/*
 * Carries a received message and its sender. Channel is set only by the three-argument constructor
 * and is null otherwise.
 */
using System;

namespace IxriNo.Common.IRC
{
  public class MessageReceivedEventArgs : EventArgs
  {
    public IUser Sender { get; }
    public IChannel Channel { get; }

    public String Message { get; }

    public MessageReceivedEventArgs(IUser sender, string message)
    {
      this.Sender = sender;
      this.Message = message;
    }

    public MessageReceivedEventArgs(IUser sender, IChannel channel, string message)
      : this(sender, message)
    {
      this.Channel = channel;
    }
  }
}
