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
      Disconnected
    }

    public ConnectionStateChangedEventArgs.StateChangeType StateChange { get; set; }

    public String Message { get; set; }
  }
}
