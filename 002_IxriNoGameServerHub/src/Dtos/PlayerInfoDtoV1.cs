/*
 * JSON form of one player in a status report; every field is required except the account id.
 */
using Newtonsoft.Json;

namespace IxriNo.GameServerHub.Dtos
{
	public class PlayerInfoDtoV1 : IPlayerInfo
	{
		/// <summary>
		/// Null for players without an account; null is omitted on output and a missing "account"
		/// reads back as null.
		/// </summary>
		[JsonProperty(PropertyName = "account", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
		public int? AccountId { get; set; }

		[JsonProperty(PropertyName = "nick", Required = Required.Always)]
		public string Nickname { get; set; }

		[JsonProperty(PropertyName = "team", Required = Required.Always)]
		public byte TeamNumber { get; set; }

		[JsonProperty(PropertyName = "score", Required = Required.Always)]
		public int Score { get; set; }

		[JsonProperty(PropertyName = "kills", Required = Required.Always)]
		public int Kills { get; set; }

		[JsonProperty(PropertyName = "deaths", Required = Required.Always)]
		public int Deaths { get; set; }
	}
}
