/*
 * A command handler whose three base overrides do nothing, adding one helper that reads a typed
 * value out of a command's JSON hashtable. The helper coerces the JSON numeric types Int64 and
 * Double into the requested type where it can, and otherwise falls back to a caller-supplied
 * default.
 */
using System;
using System.Collections;

using DalneVex.TCAT.Data;

namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// Encapsulates an implementation of Command Handler between root and clients.
    /// </summary>
    public class TcpCommandHandler : CommandHandlerBase
    {
        #region Constructors
        public TcpCommandHandler(CommandManagerBase manager)
            : base(manager)
        {
        }
        #endregion
        #region CommandHandlerBase
        /// <summary>
        /// Handles internal procedure of the handler.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The argument of the command.</param>
        /// <param name="code">The command code.</param>
        protected override void InternalProc(Object sender, ICommandEventArgs e, UInt32 code)
        {
        }
        /// <summary>
        /// Registers events.
        /// </summary>
        protected override void RegisterEvent()
        {
        }
        /// <summary>
        /// Registers methods.
        /// </summary>
        protected override void RegisterMethod()
        {
        }
        #endregion
        #region Method
        /// <summary>
        /// Looks up key in the hashtable from args.GetJsonValue(). A value already of type T is
        /// returned as is. An Int64 or Double is converted to Boolean, Int32, Int64, Double or
        /// String as the branches allow. Anything else yields def.
        /// </summary>
        protected T GetJsonValue<T>(ICommandEventArgs args, String key, T def = default(T))
        {
            Hashtable json = args.GetJsonValue();
            if (json.ContainsKey(key))
            {
                Object val = json[key];
                // An exact type match wins first, so an Int64 asked for as Int64 never reaches the
                // conversion branches. A null value fails this test and the Int64 and Double
                // tests.
                if (val is T)
                {
                    return (T)val;
                }
                else if (val is Int64)
                {
                    Int64 input = (Int64)val;
                    // Any nonzero integer maps to true, for example 5 gives true, and 5 as String
                    // gives "5".
                    if (typeof(T) == typeof(Boolean))
                    {
                        return (T)(Object)((input == 0) ? false : true);
                    }
                    else if (typeof(T) == typeof(Int32))
                    {
                        return (T)(Object)((Int32)input);
                    }
                    else if (typeof(T) == typeof(Double))
                    {
                        return (T)(Object)((Double)input);
                    }
                    else if (typeof(T) == typeof(String))
                    {
                        return (T)(Object)input.ToString();
                    }
                }
                else if (val is Double)
                {
                    Double input = (Double)val;
                    if (typeof(T) == typeof(Boolean))
                    {
                        return (T)(Object)((input == 0.0) ? false : true);
                    }
                    else if (typeof(T) == typeof(Int32))
                    {
                        // Casting Double to Int32 or Int64 drops the fractional part, so 2.7
                        // becomes 2 and -2.7 becomes -2.
                        return (T)(Object)((Int32)input);
                    }
                    else if (typeof(T) == typeof(Int64))
                    {
                        return (T)(Object)((Int64)input);
                    }
                    else if (typeof(T) == typeof(String))
                    {
                        return (T)(Object)input.ToString();
                    }
                }
            }
            // Reached when the key is missing, the value is null, or no branch covers the pair,
            // such as a String value requested as Int32.
            return def;
        }
        #endregion
    }
}
