using System.Collections.Generic;

namespace DalneVex.TCAT.Commands.Headers
{
    /// <summary>
    /// The header of a command, with the sender's network code and the addressed students.
    /// </summary>
    public class CommandHeaderVer1 : CommandHeaderBase
    {
        #region Property

        /// <summary>
        /// The sender's network code (0: the teacher, or a student not logged in).
        /// </summary>
        public byte NetworkCode { get; set; }

        /// <summary>
        /// The request's id, which its response carries again.
        /// </summary>
        public int UniqueId { get; set; }

        /// <summary>
        /// The network codes of the students that a command to the student role goes to (none: all).
        /// </summary>
        public List<byte> Users { get; } = new List<byte>();

        /// <summary>
        /// Whether the body is BSON (else JSON).
        /// </summary>
        internal bool IsBson { get; set; }

        #endregion

        #region Method

        public void AddUser(byte netCode)
        {
            Users.Add(netCode);
        }

        /// <summary>
        /// Adds the network codes; null adds none.
        /// </summary>
        public void AddUsers(byte[] netCodes)
        {
            if (netCodes != null)
            {
                Users.AddRange(netCodes);
            }
        }

        #endregion
    }
}
