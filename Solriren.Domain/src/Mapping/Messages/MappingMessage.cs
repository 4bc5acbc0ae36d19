/*
 * Defines the shared message shape, a Type tag plus an untyped payload, and converts messages to
 * and from bytes as indented JSON in ASCII. Decoding always yields a MapCoordinateMessage,
 * whatever the Type tag says.
 */
namespace Solriren.Domain.Mapping.Messages
{
    using Solriren.Shared.Extensions;
    using Newtonsoft.Json;
    using System.Text;

    public class MappingMessage
    {
        public string Type { get; set; }

        public object Message { get; set; }
    }

    public static class MappingMessageExtensions
    {
        public static byte[] ToByteArray(this MappingMessage message)
        {
            var json = message.ToJson(Formatting.Indented);
            // Encoding.ASCII turns any non-ASCII character, such as one in a path, into '?'.
            return Encoding.ASCII.GetBytes(json);
        }

        public static MapCoordinateMessage ToMapCoordinateMessage(this byte[] bytes)
        {
            string json = Encoding.ASCII.GetString(bytes);
            return json.FromJson<MapCoordinateMessage>();
        }
    }
}
