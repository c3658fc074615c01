/*
 * Joins one application with one of its channels into a single view. Identity, category, name,
 * type, studio and web links are read through from the application on every access. Channel id,
 * name and version come from the channel. Metadata alone is resolved once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxriNo.Backend.Abstractions
{
    public class ApplicationChannel : IApplicationChannel
    {
        private readonly IApplication mApplication;
        private readonly IChannel mChannel;

        public string ApplicationId => mApplication.ApplicationId;

        public string Category => mApplication.Category;
        public string ApplicationName => mApplication.ApplicationName;

        public string ApplicationType => mApplication.ApplicationType;

        public string StudioId => mApplication.StudioId;

        public string ChannelId => mChannel.ChannelId;

        public string ChannelName => mChannel.ChannelName;

        public Version ChannelVersion => mChannel.ChannelVersion;

        public IReadOnlyDictionary<string, Uri> WebLinks => mApplication.WebLinks;

        public IReadOnlyDictionary<string, string> Metadata { get; }

        public ApplicationChannel(IApplication application, IChannel channel)
        {
            mApplication = application ?? throw new ArgumentNullException(nameof(application));
            mChannel = channel ?? throw new ArgumentNullException(nameof(channel));

            // When one side has no entries, the other side's dictionary instance is used as is. A
            // new dictionary is built only when both sides have entries.
            if (mApplication.Metadata.Count == 0)
            {
                Metadata = mChannel.Metadata;
            }
            else if (mChannel.Metadata.Count == 0)
            {
                Metadata = mApplication.Metadata;
            }
            else
            {
                // Combine metadata, with entries from the channel overriding entries from the application.
                var result = mApplication.Metadata.ToDictionary(x => x.Key, x => x.Value);

                // Example: application {a=1, b=2} with channel {b=3} gives {a=1, b=3}.
                foreach (var metadataItem in mChannel.Metadata)
                    result[metadataItem.Key] = metadataItem.Value;

                Metadata = result;
            }
        }
    }

}
