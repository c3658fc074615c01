using System.Collections.Generic;

namespace IxriNo.Backend.Authentication
{
    /// <summary>
    /// An immutable snapshot of an account with numeric user levels.
    /// </summary>
    public class UserAccount
    {
        /// <summary>
        /// Gets the account'd id
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the account's username
        /// </summary>
        public string Username { get; }

        /// <summary>
        /// Gets the account's display name
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the account's user level
        /// </summary>
        public int UserLevel { get; }

        /// <summary>
        /// Gets the account's studio user levels
        /// </summary>
        public IReadOnlyDictionary<string, int> StudioUserLevels { get; }

        public UserAccount(int id, string username, string displayName, int userLevel, IDictionary<string, int> studioUserLevels) {
            Id = id;
            Username = username;
            DisplayName = displayName;
            UserLevel = userLevel;
            // Copies the caller's dictionary so later changes to it don't affect the account; a
            // null argument throws.
            StudioUserLevels = new Dictionary<string, int>(studioUserLevels);
        }
    }
}
