/*
 * Builds the game server model for an application channel, choosing the class from the
 * application's type string and rejecting applications whose category is not "games".
 */
using System;

using IxriNo.Common.Applications;

namespace IxriNo.Common.GameServers
{
  public static class GameServerFactory
  {
    public static IGameServer Create(Guid id, IApplicationChannel channel)
    {
      if (channel.Application.Category != "games")
      {
        throw new InvalidOperationException("Cannot construct a GameServer model for an application which is not of type 'game'!");
      }

      string channelType = channel.Application.Type;

      // Type names compare case-insensitively and the ECW type is tested first; any other type
      // returns null, so callers must check the result.
      if (channelType.Equals("talrovex-game-ecw", StringComparison.OrdinalIgnoreCase))
      {
        return new EcwGameServer(id, channel);
      }
      if (channelType.Equals("talrovex-game", StringComparison.OrdinalIgnoreCase))
      {
        return new TALROVEXGameServer(id, channel);
      }

      return null;
    }
  }
}
