using DalneVex.TCAT.Data;

namespace DalneVex.TCAT.Commands.Headers
{
    /// <summary>
    /// The header of a command.
    /// </summary>
    public abstract class CommandHeaderBase
    {
        #region Property

        /// <summary>
        /// Kind bits and the sender's role bits.
        /// </summary>
        public CommandType CommandType { get; set; }

        public uint CommandCode { get; set; }

        /// <summary>
        /// The role that the command goes to.
        /// </summary>
        public RunType DestType { get; set; }

        public CommandDataType DataType { get; set; }

        public short ResponseCode { get; set; }

        public bool HasError { get; set; }

        #endregion
    }
}
