/*
 * Defines an interface that adds nothing to IBackendConfiguration, and a class whose every
 * instance returns the same fixed API backend Uri.
 */
using System;

namespace IxriNo.Backend
{
    public interface IApiBackendConfiguration : IBackendConfiguration
    {
    }



    public class ApiBackendConfiguration : IApiBackendConfiguration
    {
        public static Uri cDefaultPrimaryBackend { get; } = new Uri("https://api.launcher.example/");

        public Uri BackendUri => cDefaultPrimaryBackend;
    }
}
