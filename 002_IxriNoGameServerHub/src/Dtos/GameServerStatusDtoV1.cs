/*
 * Carries a server's status as JSON. Only the name is required and the rest may be missing. Teams
 * and players are kept as concrete DTO lists, which the interface views expose directly.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxriNo.GameServerHub.Dtos
{
	public class GameServerStatusDtoV1 : IGameServerStatus
	{
		[JsonProperty(PropertyName = "name", Required = Required.Always)]
		public string Name { get; set; }

		/// <summary>
		/// Omitted from output when false, so a missing "password" reads as no password.
		/// </summary>
		[JsonProperty(PropertyName = "password", Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool HasPassword { get; set; }

		[JsonProperty(PropertyName = "map", Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string MapName { get; set; }

		[JsonProperty(PropertyName = "maxplayers", Required = Required.DisallowNull)]
		public short MaxPlayers { get; set; }

		/// <summary>
		/// Left out when zero; MaxPlayers has no such handling and is always written.
		/// </summary>
		[JsonProperty(PropertyName = "numplayers", Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Ignore)]
		public short CurrentPlayers { get; set; }

		[JsonProperty(PropertyName = "started", Required = Required.DisallowNull)]
		public DateTimeOffset StartTime { get; set; }

		[JsonProperty(PropertyName = "remaining", Required = Required.DisallowNull)]
		public TimeSpan TimeRemaining { get; set; }

		[JsonIgnore]
		public IReadOnlyList<ITeamInfo> Teams => TeamDtos;

		/// <summary>
		/// With no DefaultValue attribute the default is null, so a missing "teams" key leaves this
		/// null, matching the interface rule that games without teams report null.
		/// </summary>
		[JsonProperty(PropertyName = "teams", Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
		public IReadOnlyList<TeamInfoDtoV1> TeamDtos { get; set; }

		[JsonIgnore]
		public IReadOnlyList<IPlayerInfo> Players => PlayerDtos;

		[JsonProperty(PropertyName = "players", Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
		public IReadOnlyList<PlayerInfoDtoV1> PlayerDtos { get; set; }
	}
}
