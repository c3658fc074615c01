using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxriNo.Backend.DataContracts.ixrino {
    /// <summary>
    /// Represents the 'get-service-status' method of the 'ixrino' API version 1
    /// </summary>
    public static class GetServiceStatus {

        /// <summary>
        /// Resolved against the versioned base URL of the API this contract belongs to.
        /// </summary>
        public static string ApiMethodName { get; } = "get-service-status";

        [DataContract]
        public class Response {
            /// <summary>
            /// Maps each service name to whether it is currently up.
            /// </summary>
            [DataMember(Name = "services", IsRequired = true)]
            public Dictionary<string, bool> Services { get; set; }
        }
    }
}
