using System;

namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// Kind of a command (Request, Response, Notify) and the sender's role bits (RunType).
    /// </summary>
    [Flags]
    public enum CommandType : byte
    {
        Request = 0x01,
        Response = 0x02,
        Notify = 0x04,
        NOTICE = Notify,

        /// <summary>
        /// The teacher's network type.
        /// </summary>
        Controller = 0x10,

        /// <summary>
        /// A student's network type.
        /// </summary>
        Student = 0x20,
    }
}
