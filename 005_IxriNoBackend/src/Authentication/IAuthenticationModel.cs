/*
 * Declares the state changes an authentication model announces and the contract for such a model.
 * The contract covers the service name, session token, current user and levels, password logon,
 * logout and a change event.
 */
using System;
using System.Threading.Tasks;

namespace IxriNo.Backend.Authentication
{
    /// <summary>
    /// The aliases share values with the first four members. A switch therefore cannot label two
    /// names of one state, and ToString may print any of the names that share a value.
    /// </summary>
    public enum AuthenticationStateChange
    {
        AttemptingAuthentication,
        AuthenticatedSuccessfully,
        AuthenticationFailed,
        Deauthenticated,

        // Names the callers in 001, 006 and 007 read, each the same state as above.
        StartingLogon = AttemptingAuthentication,
        Authenticated = AuthenticatedSuccessfully,
        LoggedIn = AuthenticatedSuccessfully,
        LoginSucceeded = AuthenticatedSuccessfully,
        AuthenticationRefreshSucceeded = AuthenticatedSuccessfully,
        Connected = AuthenticatedSuccessfully,
        LoggedOut = Deauthenticated,
        Disconnected = Deauthenticated
    }

    public interface IAuthenticationModel
    {
        event EventHandler? AuthenticationStateChangedEvent;

        string Service { get; }

        string? SessionToken { get;  }

        UserAccount? User { get;  }

        int CurrentUserLevel { get;  }

        int GetUserLevelForStudio(string studioId);

        Task<bool> TryLogonAsync(string username, string password);

        void Logout();
    }
}
