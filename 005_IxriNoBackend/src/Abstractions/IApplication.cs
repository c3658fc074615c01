using System;
using System.Collections.Generic;

namespace IxriNo.Backend.Abstractions
{

    /// <summary>
    /// Represents information about an application or webpage exposed via the backend.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Used as the key when looking up the application's channels.
        /// </summary>
        string ApplicationId { get; }

        string Category { get; }

        string ApplicationName { get; }

        string ApplicationType { get; }

        string StudioId { get; }

        /// <summary>
        /// Keyed by link name.
        /// </summary>
        IReadOnlyDictionary<string, Uri> WebLinks { get; }

        /// <summary>
        /// Supplementary metadata specified by the backend about the application, intended for storing additional uncommon parameters / flags for applications.
        /// Any cross-platform parameters or flags should be strongly typed parameters of the interface in order for all platforms to recognise and use them.
        /// </summary>
        IReadOnlyDictionary<string, string> Metadata { get; }
    }
}
