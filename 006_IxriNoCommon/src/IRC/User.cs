/*
 * Represents an IRC user known to a ClientBase, with a nickname the client can rename and a
 * username that defaults to an empty string.
 */
namespace IxriNo.Common.IRC
{
  class User : IUser
  {
    #region Public Properties

    public string Nickname { get; internal set; }

    public string Username { get; protected set; }

    #endregion Public Properties

    #region Public Methods

    public User(ClientBase client, string nickname, string username = null)
    {
      this.client = client;

      this.Nickname = nickname;

      this.Username = username ?? string.Empty;
    }

    /// <summary>
    /// Sends through the owning client to the current nickname, formatted as "PRIVMSG nick
    /// :message".
    /// </summary>
    public void SendMessage(string message)
    {
      this.client.SendCommand("PRIVMSG", $"{Nickname} :{message}");
    }

    #endregion Public Methods

    #region Private Variables

    private ClientBase client;

    #endregion Private Variables
  }
}
