/*
 * Data contracts for a login call. The Request carries a username and password, and the Response
 * carries a session token, user identity, an overall user level, per-studio user levels and an
 * error string. Each property is bound to its wire name through DataMember, so renaming a C#
 * property leaves the serialized form unchanged.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxriNo.Backend.DataContracts.w3dserver;

namespace IxriNo.Backend.DataContracts
{
    internal class UserLogin
    {
        [DataContract]
        public class Request
        {
            /// <summary>
            /// EmitDefaultValue = false means a null username or password is left out of the
            /// serialized request rather than written as null.
            /// </summary>
            [DataMember(Name = "username", EmitDefaultValue = false)]
            public string Username { get; set; }

            [DataMember(Name = "password", EmitDefaultValue = false)]
            public string Password { get; set; }
        }

        [DataContract]
        public class StudioUserLevel
        {
            /// <summary>
            /// IsRequired makes deserialization throw if a studio entry lacks either key.
            /// </summary>
            [DataMember(Name = "studio-id", IsRequired = true)]
            public string StudioID { get; set; }

            [DataMember(Name = "userlevel", IsRequired = true)]
            public string UserLevel { get; set; }
        }

        [DataContract]
        public class Response
        {
            /// <summary>
            /// Response members are optional, so absent fields keep their defaults: null strings,
            /// or 0 for UserID.
            /// </summary>
            [DataMember(Name = "session-token")]
            public string Token { get; set; }

            [DataMember(Name = "userid")]
            public int UserID { get; set; }

            [DataMember(Name = "username")]
            public string Username { get; set; }

            [DataMember(Name = "displayname")]
            public string DisplayName { get; set; }

            [DataMember(Name = "userlevel")]
            public string UserLevel { get; set; }

            [DataMember(Name = "studio-userLevel")]
            public List<StudioUserLevel> StudioUserLevels { get; set; }

            [DataMember(Name = "error")]
            public string Error { get; set; }
        }
    }
}
