/*
 * Implements an asynchronous IRC client over one TcpClient. Connect resolves the host and starts a
 * connect; its callback begins a read loop and sends NICK and USER. DataReceived splits the ASCII
 * stream into lines, ProcessInput strips the prefix, and ProcessCommand hands the command to a
 * handler from mCommandHandlers. Handlers keep the joined-channel list and a shared user cache
 * current and raise connection, channel and message events. Socket state is guarded by mLock and
 * the channel list by its own lock, and each async callback ignores results from a TcpClient that
 * is no longer current.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Common.IRC
{
  public class ClientBase : IClient
  {
    #region Public Properties

    public bool IsConnected { get; private set; }

    public string UserAgent { get; private set; }

    public IUser LocalUser { get; private set; }

    /// <summary>
    /// Returns the live internal list rather than a copy, so callers see channels that are added or
    /// removed later.
    /// </summary>
    public IEnumerable<IChannel> JoinedChannels
    {
      get { return this.mChannels; }
    }

    #endregion Public Properties

    #region Public Events

    public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChangedEvent;
    public event EventHandler<ChannelStateChangedEventArgs> ChannelStateChangedEvent;
    public event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;

    #endregion Public Events

    #region Public Methods

    /// <summary>
    /// Registers the default handlers; a subclass can replace any of them, because a later
    /// RegisterCommandHandler call overwrites the same key.
    /// </summary>
    public ClientBase(string userAgent, IDiagnostics diagnostics)
    {
      this.UserAgent = userAgent;

      this.mDiagnostics = diagnostics ?? throw new ArgumentNullException("diagnostics");

      this.IsConnected = false;

      this.RegisterCommandHandler("PING", this.HandlePing);
      this.RegisterCommandHandler("JOIN", this.HandleJoin);
      this.RegisterCommandHandler("PART", this.HandlePart);
      this.RegisterCommandHandler("QUIT", this.HandleQuit);
      this.RegisterCommandHandler("PRIVMSG", this.HandlePrivMsg);
      this.RegisterCommandHandler("NICK", this.HandleNick);
      this.RegisterCommandHandler("MODE", this.HandleMode);
      this.RegisterCommandHandler(Replies.RPL_WELCOME, this.HandleWelcome);
      this.RegisterCommandHandler(Replies.RPL_NAMES, this.HandleNames);
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Returns true once the attempt has started, not when it succeeds; the outcome arrives later
    /// as ConnectionSucceeded or ConnectionFailed. False means the DNS lookup or socket setup threw
    /// here.
    /// </summary>
    public bool Connect(string server, ushort port, string nickname, string username)
    {
      this.Disconnect();

      this.NotifyConnectionStateChanged(ConnectionStateChangedEventArgs.StateChangeType.Connecting);

      this.mUsers.Clear();
      // The user cache is reset for each connection, and LocalUser is created first so handlers
      // can compare incoming nicknames with it.
      this.LocalUser = this.CreateUser(nickname, username);

      try
      {
        // This lookup is synchronous; a failure goes to the catch and is reported as
        // ConnectionFailed.
        IPHostEntry hostEntry = Dns.GetHostEntry(server);

        lock (this.mLock)
        {
          if (this.mTcpClient != null)
          {
            this.Disconnect();
          }

          this.mTcpClient = new TcpClient(AddressFamily.InterNetwork);

          // The client is passed as async state, which lets TcpClientConnected drop the callback
          // if a later Connect or Disconnect has replaced it.
          this.mTcpClient.BeginConnect(hostEntry.HostName, port,
                                       this.TcpClientConnected, this.mTcpClient);
        }

        return true;
      }
      catch (Exception ex)
      {
        this.mDiagnostics.LogError($"Failed to connect to IRC server '{server}:{port}'", ex);

        this.NotifyConnectionStateChanged(ConnectionStateChangedEventArgs.StateChangeType.ConnectionFailed);

        return false;
      }
    }

    public void Disconnect()
    {
      this.Disconnect(null);
    }

    /// <summary>
    /// Only sends the request; the local nickname changes when the server echoes NICK back and
    /// HandleNick renames the cached user.
    /// </summary>
    public bool SetNickname(string nickname)
    {
      if (!this.IsConnected)
      {
        return false;
      }

      this.SendCommand("NICK", nickname);

      return true;
    }

    /// <summary>
    /// Callers pass the name without '#', which is added here; the channel is registered only when
    /// the server's JOIN arrives.
    /// </summary>
    public virtual void JoinChannel(string name)
    {
      this.SendCommand("JOIN", "#" + name);
    }

    public void PartChannel(IChannel channel)
    {
      if (channel == null) { throw new ArgumentNullException("channel"); }

      this.SendCommand("PART", "#" + channel.Name);
    }

    #endregion Public Methods

    #region Protected Methods

    protected virtual void Dispose(bool disposing)
    {
      this.Disconnect();
    }

    /// <summary>
    /// Channel names match case-insensitively, while user lookups are ordinal.
    /// </summary>
    protected virtual Channel FindChannelByName(string channelName)
    {
      lock (this.mChannels)
      {
        return this.mChannels.FirstOrDefault((c) =>
        {
          return c.Name.Equals(channelName, StringComparison.OrdinalIgnoreCase);
        });
      }
    }

    protected virtual void RegisterConnection()
    {
      this.SendCommand("NICK", this.LocalUser.Nickname);
      this.SendCommand("USER", $"{this.LocalUser.Username} * * :{this.UserAgent}");
    }

    /// <summary>
    /// Returns the existing channel if one with that name is registered, so a repeated JOIN creates
    /// no duplicate.
    /// </summary>
    protected virtual IChannel RegisterChannel(string name)
    {
      lock (this.mChannels)
      {
        Channel channel = this.FindChannelByName(name);
        if (channel == null)
        {
          channel = new Channel(this, name);

          this.mChannels.Add(channel);
        }

        return channel;
      }
    }

    protected virtual void UnregisterChannel(Channel channel)
    {
      lock (this.mChannels)
      {
        this.mChannels.Remove(channel);
      }
    }

    /// <summary>
    /// Keys are upper-cased with the invariant culture, as ProcessCommand also does, so command
    /// names match in any case.
    /// </summary>
    protected void RegisterCommandHandler(string commandName, Action<string, string> commandHandler)
    {
      if (commandName == null) { throw new ArgumentNullException("commandName"); }

      this.mCommandHandlers[commandName.ToUpper(CultureInfo.InvariantCulture)] = commandHandler;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Raises Disconnected only if a client existed, but always clears the channel list; the user
    /// cache is left for Connect to reset.
    /// </summary>
    private void Disconnect(string reason)
    {
      lock (this.mLock)
      {
        this.IsConnected = false;

        if (this.mTcpClient != null)
        {
          if (this.mTcpClient.Connected)
          {
            this.mTcpClient.GetStream().Close();
          }

          this.mTcpClient.Close();
          this.mTcpClient = null;

          this.NotifyConnectionStateChanged(ConnectionStateChangedEventArgs.StateChangeType.Disconnected, reason);
        }

        this.mChannels.Clear();
      }
    }

    private void TcpClientConnected(IAsyncResult ar)
    {
      TcpClient client = ar.AsyncState as TcpClient;

      if ((client == null) || (client != this.mTcpClient))
      {
        return;
      }

      try
      {
        client.EndConnect(ar);

        this.IsConnected = true;

        this.NotifyConnectionStateChanged(ConnectionStateChangedEventArgs.StateChangeType.ConnectionSucceeded);

        // Each connection gets a fresh 1024-byte buffer and an empty store for partial lines.
        this.mReadBuffer = new byte[1024];
        this.mNextCommand = "";

        this.mTcpClient.GetStream().BeginRead(this.mReadBuffer, 0, this.mReadBuffer.Length,
                                               this.DataReceived, this.mTcpClient);

        // NICK and USER go out after the read loop is started; SendCommand writes through
        // mTcpClient, which is already set.
        this.RegisterConnection();
      }
      catch (Exception ex)
      {
        this.mTcpClient.Close();
        this.mTcpClient = null;

        this.NotifyConnectionStateChanged(ConnectionStateChangedEventArgs.StateChangeType.ConnectionFailed, ex.Message);
      }
    }

    private void DataReceived(IAsyncResult ar)
    {
      lock (mLock)
      {
        TcpClient client = ar.AsyncState as TcpClient;

        if ((client == null) || (client != this.mTcpClient))
        {
          return;
        }

        try
        {
          int len = this.mTcpClient.GetStream().EndRead(ar);

          if (len > 0)
          {
            this.mNextCommand += Encoding.ASCII.GetString(this.mReadBuffer, 0, len);

            // Example: for "PING :x\r\nPAR" the line "PING :x" is processed, the empty gap between
            // '\r' and '\n' is skipped, lineStart ends at 9, and "PAR" is kept for the next read.
            int lineStart = 0;
            int nextLineSep = this.mNextCommand.IndexOfAny(new char[] { '\r', '\n' }, lineStart);

            while (nextLineSep != -1)
            {
              // Segments of zero or one character are dropped, which discards the gap inside each
              // "\r\n" pair.
              if ((nextLineSep - lineStart) > 1)
              {
                this.ProcessInput(this.mNextCommand.Substring(lineStart, nextLineSep - lineStart));
              }

              lineStart = nextLineSep + 1;
              nextLineSep = this.mNextCommand.IndexOfAny(new char[] { '\r', '\n' }, lineStart);
            }

            if (lineStart > 0)
            {
              this.mNextCommand = this.mNextCommand.Substring(lineStart);
            }
          }
          else
          {
            // The server closed the connection.
            this.Disconnect("Connection closed by the server.");
            return;
          }

          // The next read is queued only after this chunk is processed, so handlers run one chunk
          // at a time under mLock.
          this.mTcpClient.GetStream().BeginRead(this.mReadBuffer, 0, this.mReadBuffer.Length,
                                                 this.DataReceived, this.mTcpClient);
        }
        catch (Exception ex)
        {
          // Any exception reaches this catch, including one thrown by a command handler, and the
          // connection is closed with its message.
          this.mTcpClient.Close();
          this.mTcpClient = null;

          this.IsConnected = false;

          this.NotifyConnectionStateChanged(ConnectionStateChangedEventArgs.StateChangeType.Disconnected, ex.Message);
        }
      }
    }

    /// <summary>
    /// Does nothing when there is no client; otherwise it frames "COMMAND arguments\r\n" in ASCII
    /// and writes it asynchronously.
    /// </summary>
    internal void SendCommand(string command, string arguments)
    {
      lock (this.mLock)
      {
        if (this.mTcpClient != null)
        {
          byte[] buffer = Encoding.ASCII.GetBytes($"{command} {arguments}\r\n");

          this.mTcpClient.GetStream().BeginWrite(buffer, 0, buffer.Length,
                                                 this.DataWritten, this.mTcpClient);
        }
      }
    }

    /// <summary>
    /// Writes from a replaced client are ignored, and a failed write disconnects with a fixed
    /// reason.
    /// </summary>
    private void DataWritten(IAsyncResult ar)
    {
      try
      {
        lock (this.mLock)
        {
          TcpClient client = ar.AsyncState as TcpClient;

          if ((client == null) || (client != this.mTcpClient))
          {
            return;
          }

          client.GetStream().EndWrite(ar);
        }
      }
      catch (Exception)
      {
        this.Disconnect("Error writing to server.");
      }
    }

    /// <summary>
    /// For ":nick!user@host PRIVMSG #room :hi" the prefix becomes "nick!user@host" and the rest
    /// "PRIVMSG #room :hi"; a line without a leading colon gets an empty prefix.
    /// </summary>
    private void ProcessInput(string input)
    {
      string prefix = string.Empty;

      if (input.StartsWith(":", StringComparison.Ordinal))
      {
        int prefixEnd = input.IndexOf(' ');

        prefix = input.Substring(1, prefixEnd - 1);

        input = input.Substring(prefixEnd + 1);
      }

      this.ProcessCommand(prefix.Trim(), input.Trim());
    }

    private void ProcessCommand(string prefix, string command)
    {
      // Lines with no space, such as a bare command without arguments, are ignored, as are
      // commands with no handler. "PRIVMSG #room :hi" calls the PRIVMSG handler with "#room :hi".
      int commandEnd = command.IndexOf(' ');

      if (-1 != commandEnd)
      {
        string commandName = command.Substring(0, commandEnd).ToUpper(CultureInfo.InvariantCulture);

        if (this.mCommandHandlers.ContainsKey(commandName))
        {
          this.mCommandHandlers[commandName](prefix, command.Substring(commandEnd + 1));
        }
      }
    }

    /// <summary>
    /// Echoes the PING arguments back unchanged.
    /// </summary>
    private void HandlePing(string prefix, string arguments)
    {
      this.SendCommand("PONG", arguments);
    }

    /// <summary>
    /// A JOIN by the local nickname registers the channel and raises Joined. Another user's JOIN
    /// adds that user only if the channel is already registered. The channel may be given with or
    /// without a leading colon.
    /// </summary>
    private void HandleJoin(string prefix, string arguments)
    {
      Match prefixMatch = Regex.Match(prefix, "^(\\S+)!(\\S+)@.+$");
      Match channelMatch = Regex.Match(arguments, "^:?#(\\S+)");

      if (prefixMatch.Success && channelMatch.Success)
      {
        string nickname = prefixMatch.Groups[1].Value;
        string username = prefixMatch.Groups[2].Value;

        string channelName = channelMatch.Groups[1].Value;

        // We joined a channel
        if (nickname.Equals(this.LocalUser.Nickname, StringComparison.Ordinal))
        {
          IChannel channel = this.RegisterChannel(channelName);

          this.NotifyChannelStateChanged(channel, ChannelStateChangedEventArgs.StateChangeType.Joined);
        }
        else // Another user joined a channel
        {
          Channel channel = this.FindChannelByName(channelName);
          if (channel != null)
          {
            User user = this.FindOrCreateUser(nickname, username);

            channel.AddUser(user, ChannelUserLevel.None);
          }
        }
      }
    }

    /// <summary>
    /// The local user's PART unregisters the channel and raises Parted; another user's PART only
    /// removes that member. PARTs for unknown channels are ignored.
    /// </summary>
    private void HandlePart(string prefix, string arguments)
    {
      string nickname = ParsePrefix(prefix).Item1;

      Match channelMatch = Regex.Match(arguments, "^:?#(\\S+)");

      if (channelMatch.Success)
      {
        string channelName = channelMatch.Groups[1].Value;

        Channel channel = this.FindChannelByName(channelName);

        if (channel != null)
        {
          // Parted a channel
          if (this.LocalUser.Nickname.Equals(nickname, StringComparison.Ordinal))
          {
            this.UnregisterChannel(channel);

            this.NotifyChannelStateChanged(channel, ChannelStateChangedEventArgs.StateChangeType.Parted);
          }
          else // Another user left the channel
          {
            IChannelUser user = channel.FindChannelUser(nickname);

            if (user != null)
            {
              channel.RemoveUser(user);
            }
          }
        }
      }
    }

    /// <summary>
    /// Removes the quitting nickname from every joined channel; the User object stays in the cache.
    /// </summary>
    private void HandleQuit(string prefix, string arguments)
    {
      string nickname = ParsePrefix(prefix).Item1;

      lock (this.mChannels)
      {
        foreach (Channel channel in this.mChannels)
        {
          IChannelUser user = channel.FindChannelUser(nickname);

          if (user != null)
          {
            channel.RemoveUser(user);
          }
        }
      }
    }

    /// <summary>
    /// Renames the cached User in place, so every holder of that object, LocalUser included, sees
    /// the new nickname; unknown nicknames are ignored.
    /// </summary>
    private void HandleNick(string prefix, string arguments)
    {
      User user = this.FindUser(ParsePrefix(prefix).Item1);

      if (user != null)
      {
        user.Nickname = arguments.TrimStart(':');
      }
    }

    /// <summary>
    /// For "#room :hi" the message is "hi" and the channel "room". A channel message is raised
    /// through the channel and only for a known member. Any other target counts as private, raised
    /// on this client with the sender looked up or cached.
    /// </summary>
    private void HandlePrivMsg(string prefix, string arguments)
    {
      var (nickname, username, _) = ParsePrefix(prefix);

      string message = arguments.Substring(arguments.IndexOf(' ') + 1).Trim();

      // The text is the trailing parameter, marked by a colon.
      if (message.StartsWith(":", StringComparison.Ordinal))
      {
        message = message.Substring(1);
      }

      if (arguments.StartsWith("#", StringComparison.Ordinal))
      {
        int targetEnd = arguments.IndexOf(' ');

        string channelName = arguments.Substring(1, targetEnd - 1);

        Channel channel = this.FindChannelByName(channelName);

        if (channel != null)
        {
          IChannelUser sender = channel.FindChannelUser(nickname);

          if (sender != null)
          {
            channel.NotifyMessageReceived(message, sender);
          }
        }
      }
      else
      {
        User sender = this.FindOrCreateUser(nickname, username);
        this.NotifyMessageReceived(message, sender);
      }
    }

    /// <summary>
    /// Splits nick!user@host into its three parts; any other form, such as a bare server name,
    /// throws to the calling handler.
    /// </summary>
    private static (string nickname, string username, string hostname) ParsePrefix(string prefix)
    {
      Match match = msPrefixRegex.Match(prefix);
      if (match.Success)
      {
        return (match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value);
      }

      throw new Exception($"Failed to parse prefix {prefix}");
    }

    /// <summary>
    /// The welcome reply means the server accepted the nickname.
    /// </summary>
    private void HandleWelcome(string prefix, string arguments)
    {
      this.NotifyConnectionStateChanged(ConnectionStateChangedEventArgs.StateChangeType.NicknameRegistered);
    }

    private void HandleMode(string prefix, string arguments)
    {
    }

    private void HandleNames(string prefix, string arguments)
    {
      Match match = Regex.Match(arguments, "^(?:\\S+\\s([=*@])\\s)?#(\\S+)\\s:(.+)?$");

      if (match.Success)
      {
        string channelName = match.Groups[2].Value;
        string[] channelUsers = match.Groups[3].Value.Split(' ');

        Channel channel = this.FindChannelByName(channelName);

        if (channel == null)
        {
          return;
        }

        // Listed users already in the channel are removed first, so the next step re-adds every
        // listed user with the level from this reply; members not in the reply stay.
        var users = this.ParseNamesList(channelUsers);

        // We use ToList to create a copy of the list
        channel.Users.Where((cu) => users.Select((u) => u.Item1.Nickname).Contains(cu.User.Nickname))
                     .ToList().ForEach((cu) => channel.RemoveUser(cu));

        users.Where((u) => !channel.Users.Select((cu) => cu.User.Nickname).Contains(u.Item1.Nickname))
             .ToList().ForEach((u) => channel.AddUser(u.Item1, u.Item2));
      }
    }

    /// <summary>
    /// A leading symbol that maps to a level other than None is stripped from the nickname;
    /// otherwise the whole entry is the nickname. Users come from the cache or are created without
    /// a username.
    /// </summary>
    private IEnumerable<Tuple<User, ChannelUserLevel>> ParseNamesList(string[] channelUsers)
    {
      var users = new List<Tuple<User, ChannelUserLevel>>();

      foreach (string channelUser in channelUsers)
      {
        ChannelUserLevel userLevel = ChannelUserLevels.UserLevelFromSymbol(channelUser.Substring(0, 1));

        string nickname = (userLevel == ChannelUserLevel.None) ? channelUser : channelUser.Substring(1);

        User user = this.FindOrCreateUser(nickname);

        users.Add(new Tuple<User, ChannelUserLevel>(user, userLevel));
      }

      return users;
    }

    #endregion Private Methods

    #region Protected Event Dispatchers

    /// <summary>
    /// Handlers run synchronously on the calling thread; when raised from DataReceived or
    /// Disconnect, that thread holds mLock.
    /// </summary>
    protected void NotifyConnectionStateChanged(ConnectionStateChangedEventArgs.StateChangeType stateChange, string message = null)
    {
      this.ConnectionStateChangedEvent?.Invoke(this, new ConnectionStateChangedEventArgs()
      {
        StateChange = stateChange,
        Message = message
      });
    }

    protected void NotifyChannelStateChanged(IChannel channel, ChannelStateChangedEventArgs.StateChangeType stateChange, string message = null)
    {
      this.ChannelStateChangedEvent?.Invoke(this, new ChannelStateChangedEventArgs(channel, stateChange, message));
    }

    protected void NotifyMessageReceived(string message, IUser sender = null)
    {
      this.MessageReceivedEvent?.Invoke(this, new MessageReceivedEventArgs(sender, message));
    }

    #endregion Protected Event Dispatchers

    #region Private User Management


    private User FindUser(string nickname)
    {
      return this.mUsers.FirstOrDefault((u) => u.Nickname.Equals(nickname, StringComparison.Ordinal));
    }

    /// <summary>
    /// Lookup is ordinal, so nicknames that differ only in case become separate cache entries.
    /// </summary>
    private User FindOrCreateUser(string nickname, string username = null)
    {
      return this.FindUser(nickname) ?? this.CreateUser(nickname, username);
    }

    /// <summary>
    /// Every user created is added to mUsers, LocalUser included.
    /// </summary>
    private User CreateUser(string nickname, string username = null)
    {
      User user = new User(this, nickname, username);

      this.mUsers.Add(user);

      return user;
    }

    #endregion Private User Management

    #region Private Static Properties

    /// <summary>
    /// Captures nickname, username and hostname from a nick!user@host prefix.
    /// </summary>
    private static Regex msPrefixRegex { get; } = new Regex("^(\\S+)!(\\S+)@(.+)$");

    #endregion Private Static Properties

    #region Private Variables

    /// <summary>
    /// Guards mTcpClient, the read buffer and the partial-line state across the socket callbacks
    /// and SendCommand.
    /// </summary>
    private readonly object mLock = new object();

    private readonly IDiagnostics mDiagnostics;

    private TcpClient mTcpClient;
    private byte[] mReadBuffer;
    /// <summary>
    /// Received text that does not yet end in a line break.
    /// </summary>
    private string mNextCommand;

    private readonly Dictionary<string, Action<string, string>> mCommandHandlers = new Dictionary<string, Action<string, string>>();

    private List<Channel> mChannels = new List<Channel>();

    /// <summary>
    /// Cache of known users shared by all channels; Connect resets it.
    /// </summary>
    private List<User> mUsers = new List<User>();

    #endregion Private Variables
  }
}
