/*
 * Keeps the backend login state. It signs in with a username and password or with a stored refresh
 * token, holds the resulting user, session token and access token, and hands out the access token,
 * refreshing it at most once per call when it has expired. Password logon, startup refresh and
 * token refresh all run through the single in-flight task in mCurrentAuthenticationTask, guarded
 * by mLock. Callers wait on that task instead of starting a second request, and
 * TryAuthenticationAsync throws if one is already set. Outcomes are announced through
 * AuthenticationStateChangedEvent with a state change and a localised message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using IxriNo.Backend.Dto.Auth;
using IxriNo.Backend.Models;
using IxriNo.Utilities;
using IxriNo.Utilities.Diagnostics;
using IxriNo.Utilities.Interfaces.Web;

namespace IxriNo.Backend.Authentication
{
    public class IxriNoAuthenticationModel : BackendApiModel, IAuthenticationModel, ITokenProvider
    {
        public event EventHandler? AuthenticationStateChangedEvent;

        private readonly ITokenPersistence mTokenPersistence;
        private readonly IDiagnostics mDiagnostics;

        private const int cApiVersion = 1;

        /// <summary>
        /// Non-null while a logon or refresh request runs. It is set and cleared only under mLock,
        /// and only the call that set it clears it.
        /// </summary>
        private Task? mCurrentAuthenticationTask;

        private readonly object mLock = new object();

        public string Service => "ixrino";

        public string? SessionToken { get; private set; }

        public UserAccount? User { get; private set; }

        public int CurrentUserLevel => User?.UserLevel ?? UserLevels.cNotAuthenticated;

        private string? mAccessToken;
        /// <summary>
        /// Absolute expiry of mAccessToken, compared against UtcNow by GetTokenAsync; it has no
        /// meaning while mAccessToken is null.
        /// </summary>
        private DateTimeOffset mAccessTokenExpiry;

        /// <summary>
        /// The refresh started at the end is not awaited, so construction returns while it runs.
        /// The start notification it raises synchronously reaches no handler, because none can be
        /// attached yet. Subscribers only hear of the outcome if it arrives after they subscribe.
        /// With no stored refresh token, nothing is sent and no event is raised.
        /// </summary>
        public IxriNoAuthenticationModel(
            IWebClient webClient,
            IBackendConfiguration backendConfiguration,
            ITokenPersistence tokenPersistence,
            IDiagnostics diagnostics)
            : base(webClient, backendConfiguration, null, diagnostics, "launcher", cApiVersion)
        {
            this.mTokenPersistence = tokenPersistence ?? throw new ArgumentNullException(nameof(tokenPersistence));
            this.mDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
            // Try to refresh the token immediately on startup -- this will also notify subscribers of successful authentication on startup.
            TryRefreshAccessToken();
        }

        /// <summary>
        /// Returns true at once when a user with the same name, compared case-insensitively, is
        /// already logged on; the backend is not contacted and the password is not checked. A
        /// different name starts a new password logon: success replaces the current user, and
        /// failure clears it. The loop repeats until no other authentication is in flight while
        /// mLock is held.
        /// </summary>
        public async Task<bool> TryLogonAsync(string username, string password)
        {
            while (true)
            {
                var currentAuthenticationTask = mCurrentAuthenticationTask;

                if (currentAuthenticationTask != null)
                {
                    // Awaited outside the lock, so the running request can take mLock to clear
                    // itself.
                    await currentAuthenticationTask.ConfigureAwait(false);
                }

                Task<bool>? authenticationTask = null;

                lock (mLock)
                {
                    // Recheck that no one else has started an authentication task while we were waiting, if so we restart the check.
                    if (mCurrentAuthenticationTask != null)
                        continue;

                    // If we're already logged on as the specified user, return success now.
                    if (User != null && User.Username.Equals(username, StringComparison.OrdinalIgnoreCase))
                        return true;

                    // Raised while mLock is held. Handlers run synchronously on this thread; they
                    // can re-enter mLock, but other threads needing it wait until the handlers
                    // return.
                    RaiseAuthenticationStateChanged(AuthenticationStateChange.AttemptingAuthentication);

                    authenticationTask = TryAuthenticateByPasswordAsync(username, password);
                }

                // authenticationTask is always set by this point; it is awaited only after the
                // lock is released.
                return authenticationTask != null && await authenticationTask.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Does nothing when no user is logged on. Clearing the persisted refresh token means the
        /// next construction sends no refresh. An authentication already in flight is not cancelled
        /// and sets these fields again when it completes.
        /// </summary>
        public void Logout()
        {
            lock (mLock)
            {
                if (User == null)
                    return;

                User = null;
                SessionToken = null;
                mAccessToken = null;
                mTokenPersistence.RefreshToken = null;
            }

            // Raised after leaving the lock, unlike the start notification in TryLogonAsync.
            RaiseAuthenticationStateChanged(AuthenticationStateChange.Deauthenticated);
        }

        // Provides the current access token -- refreshing it automatically if required
        public async Task<string?> GetTokenAsync()
        {
            // At most one refresh is tried per call, so a refreshed token that is already expired
            // is returned rather than retried endlessly. Example: the token has expired and the
            // refresh succeeds, so the next pass sees attemptedTokenRefresh set and returns the
            // new token. If the refresh fails, mAccessToken was cleared and null is returned. With
            // no access token at all, no refresh is tried.
            bool attemptedTokenRefresh = false;

            while (true)
            {
                Task? pendingAuthenticationTask = null;

                lock (mLock)
                {
                    // If an authentication task is already pending, wait for it to complete and then check expiry at that point.
                    if (mCurrentAuthenticationTask != null && !mCurrentAuthenticationTask.IsCompleted)
                    {
                        pendingAuthenticationTask = mCurrentAuthenticationTask;
                    }
                    else if (attemptedTokenRefresh == false && mAccessToken != null && mAccessTokenExpiry <= DateTimeOffset.UtcNow)
                    {
                        attemptedTokenRefresh = true;
                        // The refresh registers itself as the in-flight task before mLock is
                        // released, so concurrent callers wait on it instead of refreshing too.
                        pendingAuthenticationTask = TryRefreshAccessToken();
                    }
                    else
                    {
                        return mAccessToken;
                    }
                }

                if (pendingAuthenticationTask != null)
                    await pendingAuthenticationTask.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Precondition: no authentication is in flight; otherwise it throws
        /// InvalidOperationException. A blank stored refresh token clears the access token and
        /// yields an already completed false task, without a request or an event.
        /// </summary>
        private Task<bool> TryRefreshAccessToken()
        {
            lock (mLock)
            {
                if (mCurrentAuthenticationTask != null)
                    throw new InvalidOperationException();

                var refreshToken = mTokenPersistence.RefreshToken;

                if (string.IsNullOrWhiteSpace(refreshToken))
                {
                    mAccessToken = null;
                    return Task.FromResult(false);
                }

                var requestData = new RefreshTokenLoginRequestDtoV1
                {
                    RefreshToken = refreshToken,
                };

                // The DTO goes out as JSON text under the single form key "data", the same shape
                // as the password logon.
                var requestParameters = new Dictionary<string, string>
                {
                    { "data", JsonSerializer.Serialize(requestData) }
                };

                return TryAuthenticationAsync(requestParameters);
            }
        }

        /// <summary>
        /// Returns the higher of the global level and the level granted for studioId. Example:
        /// global 2 with studio level 5 gives 5, and with studio level 1 gives 2. An unknown or
        /// null studioId gives the global level.
        /// </summary>
        public int GetUserLevelForStudio(string studioId)
        {
            var result = CurrentUserLevel;

            if (User != null && studioId != null && User.StudioUserLevels.ContainsKey(studioId))
            {
                var studioUserLevel = User.StudioUserLevels[studioId];
                result = studioUserLevel > result ? studioUserLevel : result;
            }

            return result;
        }

        private Task<bool> TryAuthenticateByPasswordAsync(string username, string password)
        {
            var requestData = new PasswordLoginRequestDtoV1
            {
                Username = username,
                Password = password,
            };

            var requestParameters = new Dictionary<string, string>
            {
                { "data", JsonSerializer.Serialize(requestData) }
            };

            return TryAuthenticationAsync(requestParameters);
        }

        private async Task<bool> TryAuthenticationAsync(IReadOnlyDictionary<string, string> requestParameters)
        {
            bool result;
            Task<bool> submitAuthenticationTask;

            lock (mLock)
            {
                if (mCurrentAuthenticationTask != null)
                    throw new InvalidOperationException("Cannot have multiple concurrent authentication requests");

                // Kick off the authentication process -- signal other tasks to wait on our authentication task until it's complete, our authentication must complete before any other request becomes unstalled.
                submitAuthenticationTask = TrySubmitAuthenticationAsync(requestParameters);
                // TrySubmitAuthenticationAsync runs synchronously up to its first await inside
                // this lock, so the request is started and published in one locked step.
                mCurrentAuthenticationTask = submitAuthenticationTask;
            }

            result = await submitAuthenticationTask.ConfigureAwait(false);

            lock (mLock)
            {
                // Cleared only if it is still this task, so an authentication registered after
                // this one finished is left in place.
                if (mCurrentAuthenticationTask == submitAuthenticationTask)
                    mCurrentAuthenticationTask = null;
            }

            return result;
        }

        private async Task<bool> TrySubmitAuthenticationAsync(IReadOnlyDictionary<string, string> requestParameters)
        {
            // A refresh for a user who is already logged on raises no start notification, and that
            // user stays set until the response arrives.
            if (User == null)
            {
                RaiseAuthenticationStateChanged(AuthenticationStateChange.AttemptingAuthentication);
            }

            try
            {
                var response = await InvokeApiAsync<LoginResponseDtoV1>("user-login", requestParameters).ConfigureAwait(false);

                // A null response or an error response clears everything, including the persisted
                // refresh token, so a rejected refresh token is not sent again.
                if (response == null || response.Error != null)
                {
                    mTokenPersistence.RefreshToken = null;
                    User = null;
                    SessionToken = null;
                    mAccessToken = null;
                    AuthenticationCompleted(false, LocaliseAuthenticationFailureReason(response?.Error));
                    return false;
                }

                User = CreateUserFromResponse(response);
                SessionToken = response.SessionToken;
                mAccessToken = response.AccessToken;

                // The expiry is read as Unix seconds; zero or a negative value is treated as one
                // hour from now.
                if (response.AccessTokenExpiry <= 0)
                    mAccessTokenExpiry = DateTimeOffset.UtcNow + TimeSpan.FromHours(1);
                else
                    mAccessTokenExpiry = DateTimeOffset.FromUnixTimeSeconds(response.AccessTokenExpiry);

                // A response without a refresh token keeps the stored one.
                if (!string.IsNullOrWhiteSpace(response.RefreshToken))
                    mTokenPersistence.RefreshToken = response.RefreshToken;

                AuthenticationCompleted(true, Localisation.AUTHENTICATION_SUCCESS_LOGGED_IN);
                return true;
            }
            catch (Exception ex)
            {
                User = null;
                SessionToken = null;
                mAccessToken = null;
                mDiagnostics.LogError(ex);
                AuthenticationCompleted(false, Localisation.AUTHENTICATION_ERROR_BACKEND);
                return false;
            }
        }

        private void AuthenticationCompleted(bool wasSuccessful, string? message = null)
        {
            var change = wasSuccessful
                ? AuthenticationStateChange.AuthenticatedSuccessfully
                : AuthenticationStateChange.AuthenticationFailed;

            RaiseAuthenticationStateChanged(change, message);
        }

        /// <summary>
        /// Any non-blank error text maps to the invalid-credentials message, and the text itself is
        /// dropped. A null or blank error, which includes a null response, gives the generic
        /// message.
        /// </summary>
        private static string LocaliseAuthenticationFailureReason(string? failureReason)
        {
            if (string.IsNullOrWhiteSpace(failureReason))
                return Localisation.AUTHENTICATION_ERROR_GENERIC;

            return Localisation.AUTHENTICATION_ERROR_INVALID_CREDENTIALS;
        }

        /// <summary>
        /// Duplicate studio ids make ToDictionary throw; TrySubmitAuthenticationAsync catches this
        /// and reports it as a backend error.
        /// </summary>
        private static UserAccount CreateUserFromResponse(LoginResponseDtoV1 response)
        {
            return new UserAccount(
                response.UserId,
                response.Username,
                response.DisplayName,
                UserLevels.StringToUserLevel(response.UserLevel),
                response.StudioUserLevels.ToDictionary(
                    sp => sp.StudioId,
                    sp => UserLevels.StringToUserLevel(sp.UserLevel)));
        }

        /// <summary>
        /// The event is the non-generic EventHandler, so handlers get plain EventArgs and must cast
        /// to AuthenticationStateChangedEventArgs to read the state and message.
        /// </summary>
        private void RaiseAuthenticationStateChanged(AuthenticationStateChange change, string? message = null)
        {
            var args = new AuthenticationStateChangedEventArgs
            {
                StateChange = change,
                Message = message,
            };

            AuthenticationStateChangedEvent?.Invoke(this, args);
        }
    }
}
