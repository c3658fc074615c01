using System;

namespace IxriNo.Backend
{
    /// <summary>
    /// Supplies the fixed secure backend address, or the one IXRINO_BACKEND_URI names; every
    /// instance returns the same static Uri.
    /// </summary>
    public class BackendConfiguration : IBackendConfiguration
    {
        public static Uri cDefaultPrimaryBackend { get; } = new Uri(Environment.GetEnvironmentVariable("IXRINO_BACKEND_URI") ?? "https://secure.launcher.example/");

        /// <summary>
        /// Always the static default, so it cannot be set per instance.
        /// </summary>
        public Uri BackendUri => cDefaultPrimaryBackend;
    }
}
