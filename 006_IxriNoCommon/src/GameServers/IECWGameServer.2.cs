using System.Linq;

namespace IxriNo.Common.GameServers
{
    // Adding this inferface for ECW games. The EC ones don't support querying so the structure used more widely in the program is ~not~ there
    // The common members (ping, IP and Port) are however there, and therefore this interface is being directly derived from the base server interface
    public interface IECWGameServer : IGameServer
    {
        /// <summary>
        /// Password supplied when joining; servers of this kind offer no query, so only the join
        /// data is exposed.
        /// </summary>
        string Password { get; }
    }
}
