/*
 * Holds a command as a header and a body of bytes, and converts it to and from its wire form. Each
 * public constructor encodes its body once, as UTF-8 JSON text or as BSON bytes. Each then passes
 * to the private constructor, which records the body's format in the header's IsBson flag. ToBytes
 * writes the header fields in a fixed order and then the body, and FromBytes reads them back in
 * that same order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Newtonsoft.Json;

using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;

namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// A command: a header and a body, BSON when the sender wrote it as bytes, else JSON.
    /// </summary>
    public class Command
    {
        #region Constructor

        /// <summary>
        /// A body of JSON text (empty: no body).
        /// </summary>
        public Command(CommandHandlerBase handler, CommandHeaderVer1 header, string body)
            : this(header, Encoding.UTF8.GetBytes(body ?? string.Empty), false)
        {
        }

        /// <summary>
        /// A body written with BsonWriter.
        /// </summary>
        public Command(CommandHandlerBase handler, CommandHeaderVer1 header, byte[] body)
            : this(header, body, true)
        {
        }

        /// <summary>
        /// A body sent as JSON: an object, a dictionary or key-value pairs.
        /// </summary>
        public Command(CommandHandlerBase handler, CommandHeaderVer1 header, object body)
            : this(header, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject((body is KeyValuePair<string, object>[] pairs) ? pairs.ToDictionary(p => p.Key, p => p.Value) : body)), false)
        {
        }

        private Command(CommandHeaderVer1 header, byte[] body, bool bson)
        {
            // The flag is overwritten according to the constructor that was used, so any IsBson
            // value the header carried before is replaced. Receivers use it to choose a BSON or a
            // JSON reader.
            header.IsBson = bson;
            Header = header;
            Body = body;
        }

        #endregion

        #region Property

        public CommandHeaderVer1 Header { get; private set; }

        public byte[] Body { get; private set; }

        #endregion

        #region Method

        /// <summary>
        /// Builds one body entry. An array of these passed to the object constructor becomes a
        /// dictionary, so it serializes as a JSON object such as {"c":5,"u":"a"} instead of a list
        /// of pairs. A repeated key makes ToDictionary throw.
        /// </summary>
        public static KeyValuePair<string, object> KV(string key, object value)
        {
            return new KeyValuePair<string, object>(key, value);
        }

        /// <summary>
        /// The command on the wire: header fields, then the body.
        /// </summary>
        internal byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)Header.CommandType);
                writer.Write(Header.CommandCode);
                writer.Write((byte)Header.DestType);
                writer.Write((int)Header.DataType);
                writer.Write(Header.NetworkCode);
                writer.Write(Header.UniqueId);
                writer.Write(Header.ResponseCode);
                writer.Write(Header.HasError);
                writer.Write(Header.IsBson);
                // The user count is written as one byte just before the users, so FromBytes knows
                // how many to read.
                writer.Write((byte)Header.Users.Count);
                writer.Write(Header.Users.ToArray());
                // The body goes last with no length prefix, and it ends where the buffer ends.
                writer.Write(Body);
                writer.Flush();
                return stream.ToArray();
            }
        }

        internal static Command FromBytes(byte[] bytes)
        {
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                var header = new CommandHeaderVer1
                {
                    CommandType = (CommandType)reader.ReadByte(),
                    CommandCode = reader.ReadUInt32(),
                    DestType = (RunType)reader.ReadByte(),
                    DataType = (CommandDataType)reader.ReadInt32(),
                    NetworkCode = reader.ReadByte(),
                    UniqueId = reader.ReadInt32(),
                    ResponseCode = reader.ReadInt16(),
                    HasError = reader.ReadBoolean(),
                };
                var bson = reader.ReadBoolean();
                // Reads the count byte first and then that many user bytes.
                header.AddUsers(reader.ReadBytes(reader.ReadByte()));
                // Asking for the whole buffer's length returns only what remains after the header
                // and the users, which is the body. An empty remainder gives an empty body.
                return new Command(header, reader.ReadBytes(bytes.Length), bson);
            }
        }

        #endregion
    }
}
