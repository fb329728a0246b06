using System.Collections;

using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;

namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// A received command, as a handler's Proc gets it.
    /// </summary>
    public interface ICommandEventArgs
    {
        CommandHeaderBase Header { get; }

        bool Handled { get; set; }

        bool IsResponse { get; }

        /// <summary>
        /// Whether a student sent it.
        /// </summary>
        bool IsStudent { get; }

        bool HasError { get; }

        int UniqueID { get; }

        /// <summary>
        /// The sender's role.
        /// </summary>
        RunType GetSenderType();

        /// <summary>
        /// The body's top level: integers Int64, reals Double, bool, string, byte[]; nested objects
        /// and arrays stay JObject and JArray.
        /// </summary>
        Hashtable GetJsonValue();

        /// <summary>
        /// The body read as a T; default(T) when there is none.
        /// </summary>
        T GetJsonValue<T>();
    }
}
