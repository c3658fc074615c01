/*
 * Describes the request body for the package server's package fetch, naming a package by name,
 * category, and optional subcategory and version. The static class has no access modifier, so it
 * is internal to the assembly.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text.Json;
using IxriNo.Backend.Packages;

namespace IxriNo.Backend.DataContracts
{
    static class GetPackage
    {
        // ****************************************************************************************
        // Data contract classes for communication with package server "get-package" API message.
        // ****************************************************************************************

        [DataContract]
        public class Request
        {
            [DataMember(Name = "name", IsRequired = true)]
            public string Name { get; set; }
            [DataMember(Name = "category", IsRequired = true)]
            public string Category { get; set; }
            /// <summary>
            /// A null subcategory or version is omitted from the serialized request rather than
            /// sent empty.
            /// </summary>
            [DataMember(Name = "subcategory", EmitDefaultValue = false)]
            public string SubCategory { get; set; }
            [DataMember(Name = "version", EmitDefaultValue = false)]
            public string Version { get; set; }
        }

        // No response body

    }
}
