/*
 * Immutable user snapshot built from a backend user-details response; the internal constructor
 * keeps creation inside this assembly, where UsersModel does it.
 */
using System;
using static IxriNo.Backend.DataContracts.ixrino.GetUserDetails;

namespace IxriNo.Common.Users
{
    public class User
    {
        public int Id { get; }

        public string Username { get; }

        public Uri AvatarUri { get; }

        internal User(Response userDetails)
        {
            Id = userDetails.UserId;
            Username = userDetails.Username;
            AvatarUri = userDetails.AvatarUri;
        }
    }
}
