using System;

namespace IxriNo.Backend.Authentication
{
    /// <summary>
    /// Contains EventArgs passed by <see cref="IAuthenticationService.AuthenticationStateChanged"/>
    /// </summary>
    public class AuthenticationStateChangedEventArgs : EventArgs {
        /// <summary>
        /// Gets or sets the <see cref="AuthenticationStateChange"/> that occurred.
        /// </summary>
        public AuthenticationStateChange StateChange { get; set; }

        /// <summary>
        /// When applicable, gets or sets a user friendly message describing the error.
        /// </summary>
        public string Message { get; set; }
    }
}
