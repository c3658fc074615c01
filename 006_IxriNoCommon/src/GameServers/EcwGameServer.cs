/*
 * Models a TALROVEX game server variant whose flags always add DisableCustomNickname and
 * RequiresIxriNoLogin to the base flags.
 */
using System;

using IxriNo.Common.Applications;

namespace IxriNo.Common.GameServers
{
  class EcwGameServer : TALROVEXGameServer, IEcwGameServer
  {
    #region Public Properties

    public override GameServerFlags Flags 
    { 
      // A value set without these two flags does not stick, since the getter ORs them back in.
      get => base.Flags | GameServerFlags.DisableCustomNickname | GameServerFlags.RequiresIxriNoLogin; 
      set => base.Flags = value; 
    }

    public string Password => "PASSWORD_PLACEHOLDER";

    #endregion Public Properties

    #region Constructor

    public EcwGameServer(Guid id, IApplicationChannel channel)
      : base(id, channel)
    {
    }

    #endregion Constructor
  }
}
