using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace IxriNo.Utilities.Serialization
{
    /// <summary> Convenience functions for serialising and deserialising data to/from JSON. </summary>
    public static class JsonSerialization
    {
        /// <summary> Converts a data contract to a JSON string. </summary>
        /// <typeparam name="TDataContract"> The type of the data contract. </typeparam>
        /// <param name="dataContract"> The data contract. </param>
        /// <returns> A JSON string. </returns>
        public static string FromDataContract<TDataContract>(TDataContract dataContract) where TDataContract : class
        {
            var serializer = CreateSerializer<TDataContract>();

            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, dataContract);
                // The serializer writes UTF-8, so decoding with UTF-8 returns the JSON text
                // unchanged.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>   Converts a JSON stream into a data contract. </summary>
        /// <typeparam name="TDataContract">    Type of the data contract. </typeparam>
        /// <param name="json">                 The json stream. </param>
        /// <returns>   The data contract, or null if the stream was invalid. </returns>
        public static TDataContract? ToDataContract<TDataContract>(Stream json) where TDataContract : class
        {
            var serializer = CreateSerializer<TDataContract>();

            // A document of a different type gives null, while malformed JSON makes the serializer
            // throw.
            return serializer.ReadObject(json) as TDataContract;
        }

        private static DataContractJsonSerializer CreateSerializer<T>()
        {
            // Simple dictionary format writes dictionaries as JSON objects, not as arrays of key
            // and value pairs.
            return new(typeof(T), new DataContractJsonSerializerSettings
            {
                UseSimpleDictionaryFormat = true
            });
        }
    }
}
