/*
 * Declares the request and response shapes for get-user-details: a lookup by numeric "id" or by
 * "username", both sent to the same method, and a response with id, username and an optional
 * avatar URI.
 */
using System;
using System.Runtime.Serialization;

namespace IxriNo.Backend.DataContracts.ixrino
{
    public static class GetUserDetails
    {
        public static string ApiMethodName { get; } = "get-user-details";

        [DataContract]
        internal class RequestById
        {
            [DataMember(Name = "id", IsRequired = true)]
            public int UserId { get; set; }
        }

        [DataContract]
        internal class RequestByUsername {
            [DataMember(Name = "username", IsRequired = true)]
            public string Username { get; set; }
        }

        [DataContract]
        public class Response
        {
            [DataMember(Name = "id", IsRequired = true)]
            public int UserId { get; set; }

            [DataMember(Name = "username", IsRequired = true)]
            public string Username { get; set; }

            /// <summary>
            /// Not required, so an absent value leaves AvatarUri null.
            /// </summary>
            [DataMember(Name = "avatar-uri", IsRequired = false)]
            public Uri AvatarUri { get; set; }
        }
    }
}
