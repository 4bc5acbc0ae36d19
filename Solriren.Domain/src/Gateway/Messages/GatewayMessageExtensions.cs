/*
 * Converts gateway messages to and from bytes. Writing produces a 64-byte comma-separated ASCII
 * header, then dispatches on the exact runtime type to write either bare tag ids or
 * id/length/value entries. Reading parses that header and picks a request or response reader from
 * the generic type asked for, and for requests from the header's Type. Tag lists are resolved
 * against GatewayState.Tags. Value types are resolved from GatewayState lookups and cached in
 * ReverseTypeLookup.
 */
using Solriren.Domain.Gateway.State;
using Solriren.Shared.Extensions;
using Solriren.Shared.IO;
using Serilog;
using System.Reflection;
using System.Text;

namespace Solriren.Domain.Gateway.Messages
{
    public static class GatewayMessageExtensions
    {
        // Header will ALWAYS be 64 Bytes as a requirement of the UGV Project!!
        private static readonly ushort HeaderSize = 64;

        /// <summary>
        /// Keyed by exact runtime type. Serializing a type not listed here throws
        /// KeyNotFoundException in WriteMessageContents.
        /// </summary>
        private static readonly IDictionary<Type, Action<EndianWriter, GatewayMessage>> MessageContentWriters = new Dictionary<Type, Action<EndianWriter, GatewayMessage>>
        {
            { typeof(GatewayReadRequest), WriteReadRequest },
            { typeof(GatewayWriteRequest), WriteWriteRequest },
            { typeof(GatewayBroadcastRequest), WriteBroadcastRequest },
            { typeof(GatewayChangeRequest), WriteChangeRequest },
            { typeof(GatewayResponse), WriteResponse }
        };

        /// <summary>
        /// An entry is chosen when its key is assignable from the requested T. For example, asking
        /// for GatewayReadRequest selects the GatewayRequest entry, which then dispatches on the
        /// header's Type.
        /// </summary>
        private static readonly IDictionary<Type, Func<GatewayMessageHeader, EndianReader, GatewayMessage>> ByteToMessageConverters = new Dictionary<Type, Func<GatewayMessageHeader, EndianReader, GatewayMessage>>
        {
            { typeof(GatewayRequest), GetRequestMessage },
            { typeof(GatewayResponse), GetResponseMessage }
        };

        private static readonly IDictionary<GatewayRequestType, Func<EndianReader, GatewayRequest>> ByteToRequestConverters = new Dictionary<GatewayRequestType, Func<EndianReader, GatewayRequest>>
        {
            { GatewayRequestType.Read, GetReadRequestMessage },
            { GatewayRequestType.Write, GetWriteRequestMessage },
            { GatewayRequestType.Broadcast, GetBroadcastRequestMessage },
            { GatewayRequestType.Change, GetChangeRequestMessage }
        };

        /// <summary>
        /// The header is written first and the content follows directly, with no separator between
        /// them.
        /// </summary>
        public static byte[] ToByteArray<T>(this T message) where T : GatewayMessage
        {
            using (var memoryStream = new MemoryStream())
            using (var endianWriter = new EndianWriter(memoryStream))
            {
                //Writer header bits first.
                endianWriter.WriteMessageHeader(message);

                //Write the rest of the specific message bits.
                endianWriter.WriteMessageContents(message);

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Returns null when the header has fewer than five fields. Otherwise the built message's
        /// header is replaced by the parsed one, so id, timestamp and length match the bytes rather
        /// than the constructor's computed values.
        /// </summary>
        public static T ToGatewayMessage<T>(this byte[] bytes) where T : GatewayMessage
        {
            using (var memoryStream = new MemoryStream(bytes))
            using (var reader = new EndianReader(memoryStream))
            {
                var header = GetHeader(reader);

                if (header == null)
                {
                    return default;
                }

                var messageType = typeof(T);

                // Single throws when T matches neither entry, for example T = GatewayMessage. The
                // cast below throws if the header's Type builds a different request class than T.
                var message = ByteToMessageConverters.Single(p => p.Key.IsAssignableFrom(messageType)).Value(header, reader);
                message.Header = header;

                return (T)message;
            }
        }

        /// <summary>
        /// Writes each entry as a ushort id, a ushort byte count and the raw value bytes. A tag
        /// with a positive Length is fixed width: its value is truncated or zero-filled to Length,
        /// and the last byte is always zero. For example, Length 4 with bytes 41 42 43 44 45 writes
        /// 41 42 43 00, and with bytes 41 42 writes 41 42 00 00.
        /// </summary>
        public static void WriteMessageDelta(this EndianWriter writer, GatewayMessageDelta delta)
        {
            if (delta == null)
            {
                return;
            }

            //Write the padding
            delta.ForEach(d =>
            {
                var bytes = d.Value.GetBytes();
                var tag = d.Key;

                if (tag.Length > 0)
                {
                    var paddedBytes = new byte[tag.Length];

                    for (var i = 0; i < Math.Min(bytes.Length, tag.Length); i++)
                    {
                        if (i == paddedBytes.Length - 1)
                        {
                            paddedBytes[i] = 0;
                        }
                        else
                        {
                            paddedBytes[i] = bytes[i];
                        }
                    }

                    bytes = paddedBytes;
                }

                var length = (ushort)bytes.Length;

                writer.Write(d.Key.Id);
                writer.Write(length);
                writer.WriteRawBytes(bytes);
            });
        }

        /// <summary>
        /// The header is text, not binary. Its fields are joined by commas, and the empty last
        /// field leaves a trailing comma. The result is right-padded with spaces to 64 characters.
        /// For example, id 5, type 2, length 68, timestamp T and interval 100 give "5,2,68,T,100,"
        /// followed by spaces.
        /// </summary>
        private static void WriteMessageHeader(this EndianWriter writer, GatewayMessage message)
        {
            var header = message.Header;
            var headerFields = new object[]
            {
                header.Id,
                (ushort)header.Type,
                header.Length,
                header.Timestamp,
                header.BroadcastInterval,
                string.Empty //This string value is for padding
            };

            var headerString = (string.Join(',', headerFields)).PadRight(HeaderSize);
            // ASCII uses one byte per character, so the 64 padded characters become 64 bytes.
            writer.WriteRawBytes(Encoding.ASCII.GetBytes(headerString));
        }

        /// <summary>
        /// Dispatch uses the exact runtime type, not base classes.
        /// </summary>
        private static void WriteMessageContents(this EndianWriter writer, GatewayMessage message)
        {
            MessageContentWriters[message.GetType()](writer, message);
        }

        private static void WriteReadRequest(this EndianWriter writer, GatewayMessage message)
        {
            WriteGatewayTags(writer, (message as GatewayReadRequest).Tags);
        }

        private static void WriteWriteRequest(this EndianWriter writer, GatewayMessage message)
        {
            WriteMessageDelta(writer, (message as GatewayWriteRequest).Delta);
        }

        private static void WriteBroadcastRequest(this EndianWriter writer, GatewayMessage message)
        {
            WriteGatewayTags(writer, (message as GatewayBroadcastRequest).Tags);
        }

        private static void WriteChangeRequest(this EndianWriter writer, GatewayMessage message)
        {
            WriteGatewayTags(writer, (message as GatewayChangeRequest).Tags);
        }

        private static void WriteResponse(this EndianWriter writer, GatewayMessage message)
        {
            WriteMessageDelta(writer, (message as GatewayResponse).Delta);
        }

        /// <summary>
        /// A null tag list writes nothing. Otherwise each id is written as a ushort.
        /// </summary>
        private static void WriteGatewayTags(this EndianWriter writer, GatewayTags tags)
        {
            tags?.ForEach(tag => writer.Write(tag.Id));
        }


        /// <summary>
        /// The indexer throws for a header Type outside the four request kinds.
        /// </summary>
        private static GatewayRequest GetRequestMessage(GatewayMessageHeader header, EndianReader reader)
        {
            return ByteToRequestConverters[header.Type](reader);
        }

        private static GatewayResponse GetResponseMessage(GatewayMessageHeader header, EndianReader reader)
        {
            return GetResponseMessage(reader);
        }

        /// <summary>
        /// Reads exactly 64 bytes and splits them on commas. Fields after the fifth, such as the
        /// trailing spaces, are ignored. Fewer than five fields returns null. A two-field line
        /// whose first field is "Time(ms)" also returns null, but without logging an error.
        /// </summary>
        private static GatewayMessageHeader GetHeader(EndianReader reader)
        {
            // Header is ALWAYS 64 Bytes!
            var headerBytes = reader.ReadRawBytes(HeaderSize);
            var headerString = Encoding.ASCII.GetString(headerBytes).Split(',');

            if (headerString.Length < 5)
            {
                // if the header string has less than 5 parts, something went wrong or a
                // configuration changed
                if (headerString.Length != 2 || headerString[0] != "Time(ms)")
                {
                    Log.Logger.Error("Header should have 5 parts seperated by comma MsgID, Type, Length, TimeStamp, BroadcastInterval, Padding(ascii  '0')");
                }
                return null;
            }

            var parts = new ushort[]
            {
                headerString[0].Parse<ushort>(),
                headerString[1].Parse<ushort>(),
                headerString[2].Parse<ushort>()
            };

            var header = new GatewayMessageHeader
            {
                Id = parts[0],
                Type = (GatewayRequestType)parts[1],
                Length = parts[2],
                Timestamp = headerString[3].Parse<long>(),
                BroadcastInterval = headerString[4].Parse<ushort>()
            };


            return header;
        }

        private static GatewayReadRequest GetReadRequestMessage(EndianReader reader)
        {
            return new GatewayReadRequest(GetGatewayTags(reader));
        }

        private static GatewayWriteRequest GetWriteRequestMessage(EndianReader reader)
        {
            return new GatewayWriteRequest(GetMessageDelta(reader));
        }

        private static GatewayBroadcastRequest GetBroadcastRequestMessage(EndianReader reader)
        {
            return new GatewayBroadcastRequest(GetGatewayTags(reader));
        }

        private static GatewayChangeRequest GetChangeRequestMessage(EndianReader reader)
        {
            return new GatewayChangeRequest(GetGatewayTags(reader));
        }

        private static GatewayResponse GetResponseMessage(EndianReader reader)
        {
            return new GatewayResponse(GetMessageDelta(reader));
        }

        private static GatewayTags GetGatewayTags(EndianReader reader)
        {
            var tagList = new List<GatewayTag>();
            // Reads every remaining ushort up to the end of the stream, without regard to the
            // header's Length.
            var tags = reader.ReadAll<ushort>().Select(t => new GatewayTag(t)).ToGatewayTags();

            foreach (var tag in tags)
            {
                // A known id is swapped for its registered tag, so its Spacing, Max, Dependent and
                // Length carry over. An unknown id stays a bare tag.
                if (GatewayState.Tags.ContainsKey(tag.Id))
                {
                    tagList.Add(GatewayState.Tags[tag.Id]);
                }
                else
                {
                    tagList.Add(tag);
                }
            }

            return tagList.ToGatewayTags();
        }

        private static GatewayMessageDelta GetMessageDelta(EndianReader reader)
        {
            return GetMessageTagsAndValues(reader).ToGatewayMessageDelta();
        }

        /// <summary>
        /// Reads id, length and value entries until the end of the stream. A later entry with the
        /// same id overwrites the earlier value.
        /// </summary>
        private static Dictionary<GatewayTag, object> GetMessageTagsAndValues(EndianReader reader)
        {
            var dictionary = new Dictionary<GatewayTag, object>();

            // While   there are bytes in our message.
            while (reader.EndOfStream == false)
            {
                // Get the tag itself.
                var t = reader.Read<ushort>();
                var tag = new GatewayTag(t);

                // Get the agreed upon type of tag we are receiving out of the configuration.
                var type = GetTypeFromTag(tag);

                // Get the length of the value of the incoming tag.
                var length = reader.Read<ushort>();

                // A string value with a length of zero is taken as an empty string.

                byte[] bytes;
                object value;

                // A zero-length string reads no value bytes and stores an empty string.
                if (type == typeof(string) && length == 0)
                {
                    value = string.Empty;
                    dictionary[tag] = value;
                }
                else if (type != null && length != 0 && length <= 12)
                {
                    try
                    {
                        // We now know how many bytes we need to read into a new byte
                        // array so we read those into an array 
                        bytes = reader.ReadRawBytes(length);

                        // Do the thing that GOD intended at the behest of the
                        // StackOverflow gods.
                        value = bytes.ToObject(type);

                        // Once we have all the information, we take the byte array
                        // and the value type and convert it into an actual value to place
                        // into the dictionary.
                        if (dictionary.ContainsKey(tag))
                        {
                            dictionary[tag] = value;
                        }
                        else
                        {
                            dictionary.Add(tag, value);
                        }
                    }
                    catch (Exception e)
                    {
                        // A conversion failure is printed to the console, and the loop moves on to
                        // the next entry.
                        Console.WriteLine($"Failed to read bytes correctly in GatewayMessageExtensions.cs: {e}");
                    }
                }
                else
                {
                    break;
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Resolves a tag's value type in order: the ReverseTypeLookup cache, then a plain
        /// property's type, then an arrayed property's element type when the id falls on an element
        /// slot. Hits are cached and misses return null without caching.
        /// </summary>
        private static Type GetTypeFromTag(GatewayTag tag)
        {
            if (GatewayState.ReverseTypeLookup.ContainsKey(tag))
            {
                return GatewayState.ReverseTypeLookup[tag];
            }

            if (GatewayState.TagsAndProperties.ContainsKey(tag))
            {
                var t = GatewayState.TagsAndProperties[tag].PropertyType;
                GatewayState.ReverseTypeLookup.Add(tag, t);
                return t;
            }

            foreach (var x in GatewayState.ArrayedTagsAndProperties)
            {
                var gap = tag.Id - x.Key.Id;

                // For example, base 200, Spacing 2 and Max 3 match 200, 202 and 204, but not 201
                // or 206. A Spacing of 0 gives an empty range, so the modulo is never reached.
                if (tag.Id >= x.Key.Id && tag.Id < x.Key.Id + (x.Key.Spacing * x.Key.Max) && gap % x.Key.Spacing == 0)
                {
                    var property = x.Value;
                    var type = property.PropertyType.GetElementType();
                    GatewayState.ReverseTypeLookup.Add(tag, type);
                    return type;
                }
            }

            return null;
        }
    }
}
