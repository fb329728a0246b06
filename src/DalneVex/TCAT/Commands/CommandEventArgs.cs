/*
 * Wraps a received command for the handlers' Procs. It exposes header facts taken from its bits
 * and parses the body on demand, as BSON or JSON according to the header's IsBson flag.
 */
using System;
using System.Collections;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;

namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// A received command (NetworkCore.CommandReceived).
    /// </summary>
    internal class CommandEventArgs : EventArgs, ICommandEventArgs
    {
        #region Constructor

        private readonly Command m_command;

        public CommandEventArgs(Command command)
        {
            m_command = command;
        }

        #endregion

        #region ICommandEventArgs

        public CommandHeaderBase Header => m_command.Header;

        public bool Handled { get; set; }

        public bool IsResponse => (m_command.Header.CommandType & CommandType.Response) != 0;

        public bool IsStudent => RunType.NetworkTablet == GetSenderType();

        public bool HasError => m_command.Header.HasError;

        public int UniqueID => m_command.Header.UniqueId;

        public RunType GetSenderType()
        {
            // CommandType keeps the kind in its low nibble and the sender's role in its high
            // nibble, so masking with 0xF0 keeps only the role. For example, 0x22 gives 0x20.
            return (RunType)((byte)m_command.Header.CommandType & 0xF0);
        }

        public Hashtable GetJsonValue()
        {
            var table = new Hashtable();
            var json = GetJsonValue<JObject>();
            if (json != null)
            {
                foreach (var property in json.Properties())
                {
                    var value = property.Value as JValue;
                    // Integers are widened to long, so callers can cast with (long) whatever
                    // integer size the reader produced. Nested objects and arrays are kept as
                    // JTokens. An empty body gives an empty table, so every lookup returns null.
                    table[property.Name] = (value == null) ? property.Value : (value.Type == JTokenType.Integer) ? Convert.ToInt64(value.Value) : value.Value;
                }
            }
            return table;
        }

        public T GetJsonValue<T>()
        {
            if (m_command.Body.Length == 0)
            {
                return default(T);
            }

            var stream = new MemoryStream(m_command.Body);
            using (var reader = m_command.Header.IsBson ? (JsonReader)new BsonReader(stream) : new JsonTextReader(new StreamReader(stream)))
            {
                // DateParseHandling.None keeps date-like strings as strings instead of turning
                // them into DateTime values.
                return new JsonSerializer { DateParseHandling = DateParseHandling.None }.Deserialize<T>(reader);
            }
        }

        #endregion
    }
}
