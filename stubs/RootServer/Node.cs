// Stand-in for the classroom root server (TCAT_ROOT): one connection of a node to it.
using System.IO;
using System.Net;
using System.Net.Sockets;

using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Data;
using DalneVex.TCAT.Net;

namespace RootServer
{
    /// <summary>
    /// A connection of a teacher or a student; a logged-in student's has its network code.
    /// </summary>
    internal class Node
    {
        #region Constructor

        public Node(TcpClient tcp)
        {
            Stream = tcp.GetStream();
            IPAddress = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString();
        }

        #endregion

        #region Property

        public Stream Stream { get; private set; }

        public string IPAddress { get; private set; }

        public RunType Role { get; set; }

        /// <summary>
        /// A sender pool connection: it belongs to the node that its commands name.
        /// </summary>
        public bool IsPool { get; set; }

        public byte NetCode { get; set; }

        public long SysUserId { get; set; }

        public string UserId { get; set; }

        public bool IsManualLogin { get; set; }

        public string UserName { get; set; }

        public string StudentNumber { get; set; }

        #endregion

        #region Method

        public void Write(Command command)
        {
            lock (this)
            {
                NetworkCore.Write(Stream, command);
            }
        }

        #endregion
    }
}
