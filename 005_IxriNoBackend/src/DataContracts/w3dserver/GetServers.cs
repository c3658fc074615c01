/*
 * Contracts for a server-list query. The Request has no members, and the Response holds a sequence
 * of server entries. Each entry carries addressing, game identity, optional metadata and
 * name/value extended data.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxriNo.Backend.DataContracts.w3dserver
{
	public class GetServers
	{
		[DataContract]
		public class Request
		{
		}

		[DataContract]
		public class Response
		{
			/// <summary>
			/// IsRequired makes deserialization throw if the response has no servers key.
			/// </summary>
			[DataMember(Name = "servers", IsRequired = true)]
			public IEnumerable<ServerDetails> Servers { get; set; }
		}

		[DataContract]
		public class ServerDetails
		{
			[DataMember(Name = "id", IsRequired = true)]
			public int ID { get; set; }

			[DataMember(Name = "guid", IsRequired = true)]
			public string GUID { get; set; }

			[DataMember(Name = "ip-address", IsRequired = true)]
			public int IPAddress { get; set; }

			/// <summary>
			/// A private member still serializes because it carries DataMember. The unchecked casts
			/// let the full unsigned wire range round-trip through the signed Port. For example, a
			/// wire value of 65535 becomes a Port of -1, and a Port of -1 is written back as 65535.
			/// </summary>
			[DataMember(Name = "game-port", IsRequired = true)]
			private ushort PortValue { get { return unchecked((ushort)Port); } set { Port = unchecked((short)value); } }

			/// <summary>
			/// Not a DataMember itself, so it reaches the wire only through PortValue.
			/// </summary>
			public short Port { get; set; }

			[DataMember(Name = "gsa-query-port", IsRequired = false)]
			public ushort GSAPort { get; set; }

			[DataMember(Name = "name", IsRequired = false)]
			public string Name { get; set; }

			[DataMember(Name = "region", IsRequired = false)]
			public string Region { get; set; }

			[DataMember(Name = "game-id", IsRequired = true)]
			public string GameId { get; set; }

			[DataMember(Name = "game-channel", IsRequired = true)]
			public string GameChannel { get; set; }

			[DataMember(Name = "password", IsRequired = false)]
			public string Password { get; set; }

			[DataMember(Name = "flags", IsRequired = false)]
			public int Flags { get; set; }

			[DataMember(Name = "extended-data", IsRequired = false)]
			public IEnumerable<GameServerExtendedData> ExtendedData { get; set; }
		}

		[DataContract]
		public class GameServerExtendedData
		{
			[DataMember(Name = "name", IsRequired = true)]
			public string Name { get; set; }

			[DataMember(Name = "value", IsRequired = true)]
			public string Value { get; set; }
		}
	}
}
