using IxriNo.Common.Applications;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Common.GameServers
{
    /// <summary>
    /// Adds nothing to TALROVEXGameServer; it exists only as its own type.
    /// </summary>
    internal class ECWGameServer : TALROVEXGameServer
    {
        public ECWGameServer(int id, string guid, IApplicationChannel channel, IDiagnostics diagnostics) 
            : base(id, guid, channel, diagnostics)
        {
        }
    }
}
