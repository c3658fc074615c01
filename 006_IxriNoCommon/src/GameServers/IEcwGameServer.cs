namespace IxriNo.Common.GameServers
{
    /// <summary>
    ///     Defines the methods and properties for an ECW game server.
    /// </summary>
    /// <seealso cref="IGameServer" />
    public interface IEcwGameServer : IGameServer
    {
        /// <summary>
        ///     Get the server password.  Because of protocol limitations this value may no be available on all servers and
        ///     will return
        ///     an empty string regardless of whether the server has a password set.
        /// </summary>
        string Password { get; }
    }
}
