using System;

namespace IxriNo.Backend
{
    /// <summary>
    /// Supplies the fixed secure backend address; every instance returns the same static Uri.
    /// </summary>
    public class BackendConfiguration : IBackendConfiguration
    {
        public static Uri cDefaultPrimaryBackend { get; } = new Uri("https://secure.launcher.example/");

        /// <summary>
        /// Always the static default, so it cannot be set per instance.
        /// </summary>
        public Uri BackendUri => cDefaultPrimaryBackend;
    }
}
