/*
 * Pairs a studio ID with a user level given as text; both members are required when deserialized.
 */
using System.Runtime.Serialization;

namespace IxriNo.Backend.Dto.Auth
{
    [DataContract]
    public class StudioUserLevelDtoV1
    {
        [DataMember(Name = "studio-id", IsRequired = true)]
        public string StudioId { get; set; }

        [DataMember(Name = "userlevel", IsRequired = true)]
        public string UserLevel { get; set; }
    }
}
