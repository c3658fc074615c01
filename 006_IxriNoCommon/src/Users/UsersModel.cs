/*
 * Looks up users by numeric id or by username through the backend client and caches every success
 * in a concurrent dictionary keyed by id. Both lookups check the cache first, fetch on a miss and
 * store through GetOrAdd. Failures are logged as warnings and return null without caching, so a
 * later call retries. Entries are never removed, so a cached user is returned from then on.
 */
using IxriNo.Backend.Client;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using IxriNo.Utilities.Diagnostics;

namespace IxriNo.Common.Users
{
    public class UsersModel : IUsersModel
    {
        public UsersModel(ILauncherBackendClient backendClient, IDiagnostics diagnostics)
        {
            mBackendClient = backendClient ?? throw new ArgumentNullException(nameof(backendClient));
            mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
        }

        public async Task<User> GetUserById(int id)
        {
            if (mCache.ContainsKey(id))
            {
                return mCache[id];
            }

            var user = await GetDetailsForUserById(id).ConfigureAwait(false);
            if (user == null)
            {
                return null;
            }

            // If two calls for the same id race, both fetch, but GetOrAdd keeps the first User
            // stored and returns that one to both.
            return mCache.GetOrAdd(id, user);
        }

        public async Task<User> GetUserByUsername(string username)
        {
            // Linear scan of cached values with a case-sensitive ordinal match, so users cached by
            // an id lookup are found by name too.
            var existing = mCache.Where(kv => kv.Value.Username.Equals(username, StringComparison.Ordinal)).Select(kv => kv.Value).FirstOrDefault();
            if (existing != null)
            {
                return existing;
            }

            var details = await GetDetailsForUserByUsername(username).ConfigureAwait(false);
            if (details == null)
            {
                return null;
            }

            // Cached under the id the backend returned, so a later GetUserById for that id is
            // served from the cache.
            return mCache.GetOrAdd(details.Id, details);
        }

        private async Task<User> GetDetailsForUserById(int id)
        {
            try
            {
                var userDetailsDto = await mBackendClient.GetUserDetailsAsync(id).ConfigureAwait(false);
                return new User(userDetailsDto);
            }
            catch (Exception e)
            {
                mDiagnostics.LogWarning($"Failed to get details for user account ID '{id}'", e);
                return null;
            }
        }

        private async Task<User> GetDetailsForUserByUsername(string username)
        {
            try
            {
                var userDetailsDto = await mBackendClient.GetUserDetailsAsync(username).ConfigureAwait(false);
                return new User(userDetailsDto);
            }
            catch (Exception e)
            {
                mDiagnostics.LogWarning($"Failed to get details for user account with username '{username}'", e);
                return null;
            }
        }

        private readonly ConcurrentDictionary<int, User> mCache = new ConcurrentDictionary<int, User>();
        private readonly ILauncherBackendClient mBackendClient;
        private readonly IDiagnostics mDiagnostics;
    }
}
