/*
 * Converts data-contract objects to and from JSON with DataContractJsonSerializer: serialising
 * writes into a memory buffer and decodes it as UTF-8 text, while deserialising reads directly
 * from a caller-supplied stream.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace IxriNo.Utilities
{
    public static class Serialization
    {
        public static class JSON
        {
            public static string FromDataContract<T>(T dataContract) where T : class
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));

                // Serialize into JSON and convert to a string:
                using (MemoryStream msObj = new MemoryStream())
                {
                    ser.WriteObject(msObj, dataContract);
                    return Encoding.UTF8.GetString(msObj.ToArray());
                }
            }

            public static T ToDataContract<T>(Stream json) where T : class
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
                // The stream is left open for the caller; a result that is not a T comes back as
                // null instead of throwing.
                return ser.ReadObject(json) as T;
            }
        }
    }
}
