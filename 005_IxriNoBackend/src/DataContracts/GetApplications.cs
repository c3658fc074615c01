/*
 * Defines the data shapes for the backend application listing calls. An optional type filter goes
 * out; a list of applications comes back with their channels, web links and name/value extended
 * data. ApplicationDetails and ApplicationChannelDetails also implement IApplication and IChannel,
 * so deserialized objects can be passed straight to ApplicationChannel. Web links and extended
 * data are turned into dictionaries on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxriNo.Backend.Abstractions;

namespace IxriNo.Backend.DataContracts
{
    public static class GetApplications
    {
        // ****************************************************************************************
        // Data contract classes for communication with backend "get-applications" and "get-applications-by-category" API methods
        // ****************************************************************************************


        [DataContract]
        internal class Request
        {
            /// <summary>
            /// Left out of the serialized request when null, so no filter is sent.
            /// </summary>
            [DataMember(Name = "type", IsRequired = false, EmitDefaultValue = false)]
            public string? Type { get; set; }
        }

        [DataContract]
        internal class Response
        {
            [DataMember(Name = "applications", IsRequired = true)]
            public IEnumerable<ApplicationDetails>? Applications { get; set; }
        }

        [DataContract]
        public class ApplicationDetails : IApplication
        {
            [DataMember(Name = "id", IsRequired = true)]
            public string? ID { get; set; }

            /// <summary>
            /// Being public, this property also serves as the implicit IApplication.Category
            /// implementation.
            /// </summary>
            [DataMember(Name = "category", IsRequired = true)]
            public string? Category { get; set; }

            [DataMember(Name = "name", IsRequired = true)]
            public string? Name { get; set; }

            [DataMember(Name = "type", IsRequired = true)]
            public string? Type { get; set; }

            [DataMember(Name = "studio-id", IsRequired = false)]
            public string? StudioID { get; set; }

            [DataMember(Name = "channels", IsRequired = true)]
            public IEnumerable<ApplicationChannelDetails>? Channels { get; set; }

            [DataMember(Name = "web-links", IsRequired = false)]
            public IEnumerable<ApplicationWebLink>? WebLinks { get; set; }

            [DataMember(Name = "extended-data", IsRequired = false)]
            public IEnumerable<ApplicationExtendedData>? ExtendedData { get; set; }

            /// <summary>
            /// The null-forgiving reads return null if the backend omitted a field. StudioID is
            /// optional, so StudioId is null whenever it is absent.
            /// </summary>
            string IApplication.ApplicationId => ID!;

            string IApplication.ApplicationName => Name!;

            string IApplication.ApplicationType => Type!;

            string IApplication.StudioId => StudioID!;

            /// <summary>
            /// A new dictionary is built on each read. A missing list gives an empty one, while a
            /// duplicate or null name makes ToDictionary throw.
            /// </summary>
            IReadOnlyDictionary<string, Uri> IApplication.WebLinks => WebLinks?.ToDictionary(wl => wl.Name, wl => wl.URI) ?? new Dictionary<string, Uri>();

            IReadOnlyDictionary<string, string> IApplication.Metadata => ExtendedData?.ToDictionary(ed => ed.Name, ed => ed.Value) ?? new Dictionary<string, string>();

        }

        [DataContract]
        public class ApplicationChannelDetails : IChannel
        {
            [DataMember(Name = "id", IsRequired = true)]
            public string? ID { get; set; }

            [DataMember(Name = "name", IsRequired = true)]
            public string? Name { get; set; }

            /// <summary>
            /// Carried in the data only; IChannel has no member that exposes it.
            /// </summary>
            [DataMember(Name = "user-level", IsRequired = true)]
            public string? UserLevel { get; set; }

            [DataMember(Name = "current-version", IsRequired = true)]
            public string? CurrentVersion { get; set; }

            [DataMember(Name = "extended-data", IsRequired = false)]
            public IEnumerable<ApplicationExtendedData>? ExtendedData { get; set; }

            string IChannel.ChannelId => ID!;

            string IChannel.ChannelName => Name!;

            /// <summary>
            /// Unparsable or missing versions become 0.0 rather than throwing: "1.2.3" gives 1.2.3,
            /// while "beta" or null gives 0.0.
            /// </summary>
            Version IChannel.ChannelVersion => Version.TryParse(CurrentVersion, out var result) ? result : new Version();

            /// <summary>
            /// Built the same way as the application metadata: a fresh dictionary on each read,
            /// empty when the list is missing.
            /// </summary>
            IReadOnlyDictionary<string, string> IChannel.Metadata => ExtendedData?.ToDictionary(ed => ed.Name, ed => ed.Value) ?? new Dictionary<string, string>();
        }

        [DataContract]
        public class ApplicationWebLink
        {
            [DataMember(Name = "name", IsRequired = true)]
            public string? Name { get; set; }

            [DataMember(Name = "uri", IsRequired = true)]
            public Uri? URI { get; set; }
        }

        [DataContract]
        public class ApplicationExtendedData
        {
            [DataMember(Name = "name", IsRequired = true)]
            public string? Name { get; set; }
            [DataMember(Name = "value", IsRequired = true)]
            public string? Value { get; set; }
        }
    }
}
