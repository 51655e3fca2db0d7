/*
 * Converts between JSON text and data-contract objects, encoding UTF-8 both ways. Each call builds
 * its own serializer and memory stream, so calls share no state.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Intuit.Spc.Authorization.Internal.Utilities
{
    internal static class SerializationUtilities
    {
        public static T Deserialize<T>(string json)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }

        public static string Serialize<T>(T value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                // ToArray copies everything that was written, whatever position the stream is left
                // at.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
