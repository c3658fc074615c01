using System;
using System.Collections.Generic;

namespace IxriNo.Common.Applications
{
    public interface IApplication
    {
        event EventHandler<ApplicationChannelListChangedEventArgs> ChannelListChanged;

        string Id { get; }

        string Name { get; }

        string Category { get; }

        string Type { get; }

        string StudioId { get; }

        IReadOnlyList<IApplicationChannel> Channels { get; }

        IReadOnlyDictionary<string, string> ExtendedData { get; }

        /// <summary>
        ///     Get a read-only dictionary of web links where the key is a link type and the value the corresponding
        ///     URL.
        /// </summary>
        IReadOnlyDictionary<string, Uri> WebLinks { get; }

        /// <summary>
        /// Returns defaultValue when the name is not present.
        /// </summary>
        string GetExtendedDataValue(string name,
                                    string defaultValue = null);
    }
}
