/*
 * Describes the login response body. Its wire names mix hyphenated, camel-case and lower-case
 * forms and must match the server exactly. No member is marked required, so absent fields
 * deserialize as null or zero.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxriNo.Backend.Dto.Auth
{
    [DataContract]
    public class LoginResponseDtoV1
    {
        [DataMember(Name = "session-token")]
        public string SessionToken { get; set; }

        [DataMember(Name = "accessToken")]
        public string AccessToken { get; set; }

        [DataMember(Name = "accessTokenExpiry")]
        public int AccessTokenExpiry { get; set; }

        [DataMember(Name = "refreshToken")]
        public string RefreshToken { get; set; }

        [DataMember(Name = "userid")]
        public int UserId { get; set; }

        [DataMember(Name = "username")]
        public string Username { get; set; }

        [DataMember(Name = "displayname")]
        public string DisplayName { get; set; }

        /// <summary>
        /// The user level arrives as text rather than as a number.
        /// </summary>
        [DataMember(Name = "userlevel")]
        public string UserLevel { get; set; }

        [DataMember(Name = "studio-userLevel")]
        public List<StudioUserLevelDtoV1> StudioUserLevels { get; set; }

        [DataMember(Name = "error")]
        public string Error { get; set; }
    }
}
