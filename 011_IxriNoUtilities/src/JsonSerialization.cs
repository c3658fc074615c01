/*
 * Converts data contracts to and from JSON with DataContractJsonSerializer, producing a UTF-8
 * string and reading from a stream; dictionaries are written as plain JSON objects rather than
 * arrays of key/value pairs.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace IxriNo.Utilities
{
    public static class JsonSerialization
    {
        public static string FromDataContract<TDataContract>(TDataContract dataContract)
            where TDataContract : class
        {
            var serializer = CreateSerializer<TDataContract>();

            using (var memoryStream = new MemoryStream())
            {
                serializer.WriteObject(memoryStream, dataContract);
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }

        public static TDataContract ToDataContract<TDataContract>(Stream json)
            where TDataContract : class
        {
            var serializer = CreateSerializer<TDataContract>();
            // The as cast yields null when the object read is not a TDataContract.
            return serializer.ReadObject(json) as TDataContract;
        }

        private static DataContractJsonSerializer CreateSerializer<T>()
        {
            return new DataContractJsonSerializer(
                typeof(T),
                new DataContractJsonSerializerSettings() { UseSimpleDictionaryFormat = true });
        }
    }
}
