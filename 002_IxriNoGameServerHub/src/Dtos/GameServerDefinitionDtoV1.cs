/*
 * Maps a game server definition to and from JSON with Newtonsoft.Json. Id, game, address and port
 * must be present. Channel, region and flags fall back to defaults when absent and are left out of
 * the output when they equal those defaults.
 */
using System;
using System.ComponentModel;
using System.Net;
using Newtonsoft.Json;

namespace IxriNo.GameServerHub.Dtos
{
	public class GameServerDefinitionDtoV1 : IGameServerDefinition
	{
		[JsonProperty(PropertyName = "id", Required = Required.Always)]
		public Guid Id { get; set; }

		[JsonProperty(PropertyName = "game", Required = Required.Always)]
		public string GameId { get; set; }

		/// <summary>
		/// When "channel" is missing, deserialization fills in "release"; when it equals "release",
		/// serialization leaves it out. An explicit null fails.
		/// </summary>
		[DefaultValue("release")]
		[JsonProperty(PropertyName = "channel", Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
		public string GameChannelId { get; set; }

		[JsonIgnore]
		public IPAddress Address { get; set; }

		/// <summary>
		/// Private but still serialized because it carries JsonProperty; parsing throws on text
		/// that is not an IP address, and reading it needs Address to be set.
		/// </summary>
		[JsonProperty(PropertyName = "address", Required = Required.Always)]
		private string AddressString
		{
			get => Address.ToString();
			set => Address = IPAddress.Parse(value);
		}

		[JsonProperty(PropertyName = "port", Required = Required.Always)]
		public short Port { get; set; }

		[DefaultValue("")]
		[JsonProperty(PropertyName = "region", Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
		public string Region { get; set; } = "";

		[DefaultValue(GameServerFlags.None)]
		[JsonProperty(PropertyName = "flags", Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
		public GameServerFlags Flags { get; set; }
	}
}
