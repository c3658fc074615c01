/*
 * Carries a connection state change and an optional message for ConnectionStateChangedEvent. Each
 * alias has the same value as the state it names, so the two names compare equal.
 */
using System;

namespace IxriNo.Common.IRC
{
  public class ConnectionStateChangedEventArgs : EventArgs
  {
    public enum StateChangeType
    {
      Connecting,
      ConnectionSucceeded,
      NicknameRegistered,
      ConnectionFailed,
      Disconnected,

      // The names the launcher reads for these states
      Connected = ConnectionSucceeded,
      Registered = NicknameRegistered,
      ConnectionLost = Disconnected
    }

    public ConnectionStateChangedEventArgs.StateChangeType StateChange { get; set; }

    public String Message { get; set; }
  }
}
