/*
 * Adds an optional "status" object to the definition JSON, omitted when StatusDto is null and
 * exposed as IGameServerStatus through Status.
 */
using Newtonsoft.Json;

namespace IxriNo.GameServerHub.Dtos
{
	public class GameServerDefinitionWithStatusDtoV1 : GameServerDefinitionDtoV1, IGameServer
	{
		[JsonIgnore]
		public IGameServerStatus Status => StatusDto;

		[JsonProperty(PropertyName = "status", Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Ignore)]
		public GameServerStatusDtoV1 StatusDto { get; set; }
	}
}
