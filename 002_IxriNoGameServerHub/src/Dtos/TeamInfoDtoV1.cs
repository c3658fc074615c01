/*
 * JSON form of one team in a status report; all five fields, keyed "id", "name", "score", "kills"
 * and "deaths", must be present and non-null or deserialization fails.
 */
using Newtonsoft.Json;

namespace IxriNo.GameServerHub.Dtos
{
	public class TeamInfoDtoV1 : ITeamInfo
	{
		[JsonProperty(PropertyName = "id", Required = Required.Always)]
		public byte TeamNumber { get; set; }

		[JsonProperty(PropertyName = "name", Required = Required.Always)]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "score", Required = Required.Always)]
		public int Score { get; set; }

		[JsonProperty(PropertyName = "kills", Required = Required.Always)]
		public int Kills { get; set; }

		[JsonProperty(PropertyName = "deaths", Required = Required.Always)]
		public int Deaths { get; set; }
	}
}
