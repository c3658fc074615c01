using System;
using System.Collections.Generic;

namespace IxriNo.Backend.Abstractions
{
    /// <summary>
    /// Interface for one of the channels of an application related to the backend.
    /// </summary>
    public interface IChannel
    {
        string ChannelId { get; }

        string ChannelName { get; }

        /// <summary>
        /// Implementations may return 0.0 when the backend version cannot be parsed.
        /// </summary>
        Version ChannelVersion { get; }

        IReadOnlyDictionary<string, string> Metadata { get; }
    }
}
