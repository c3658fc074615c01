/*
 * Carries the package server's details query. Request and response both hold arrays of
 * PackageDetails, so one type names the packages going out and describes them coming back with
 * size, checksum data or an error. Request and Response are internal; only PackageDetails is
 * visible to callers such as IPackageServerClient.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxriNo.Backend.DataContracts
{
    public static class GetPackageDetails
    {
        // ****************************************************************************************
        // Data contract classes for communication with package server "get-package-details" API message.
        // ****************************************************************************************

        [DataContract]
        public class PackageDetails
        {
            [DataMember(Name = "name", IsRequired = true)]
            public string Name { get; set; }
            [DataMember(Name = "category", IsRequired = true)]
            public string Category { get; set; }
            [DataMember(Name = "subcategory", EmitDefaultValue = false)]
            public string SubCategory { get; set; }
            [DataMember(Name = "version", EmitDefaultValue = false)]
            public string Version { get; set; }
            /// <summary>
            /// With EmitDefaultValue false, a zero size, zero chunk size, or null checksum, chunk
            /// map or error is omitted when serialized.
            /// </summary>
            [DataMember(Name = "size", EmitDefaultValue = false)]
            public uint Size { get; set; }
            [DataMember(Name = "checksum", EmitDefaultValue = false)]
            public string Checksum { get; set; }
            [DataMember(Name = "checksum-chunk-size", EmitDefaultValue = false, IsRequired = false)]
            public long ChecksumChunkSize { get; set; }
            /// <summary>
            /// Maps long keys to checksum strings alongside ChecksumChunkSize; the property stays
            /// null when the server leaves it out.
            /// </summary>
            [DataMember(Name = "checksum-chunks", EmitDefaultValue = false, IsRequired = false)]
            public Dictionary<long, string> ChecksumChunks { get; set; }
            /// <summary>
            /// Set per entry, so one response can mix failed packages with described ones.
            /// </summary>
            [DataMember(Name = "error", EmitDefaultValue = false)]
            public string Error { get; set; }
        }

        [DataContract]
        internal class Request
        {
            [DataMember(Name = "packages", IsRequired = true)]
            public PackageDetails[] Packages { get; set; }
        }

        [DataContract]
        internal class Response
        {
            [DataMember(Name = "packages", IsRequired = true)]
            public PackageDetails[] Packages { get; set; }
        }
    }
}
