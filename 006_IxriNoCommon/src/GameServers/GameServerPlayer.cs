/*
 * Holds a player's fixed, non-null nickname along with a score and team number that can change.
 */
using System;

namespace IxriNo.Common.GameServers
{
  class GameServerPlayer : IGameServerPlayer
  {
    public string Nickname { get; }
    public int Score { get; set; }
    public int TeamNumber { get; set; }

    public GameServerPlayer(string nickname)
    {
      this.Nickname = nickname ?? throw new ArgumentNullException("nickname");
    }
  }
}
