using System;
using System.IO;
using System.Net.Sockets;

using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Data;

namespace DalneVex.TCAT.Net
{
    /// <summary>
    /// A connection to the root server.
    /// </summary>
    public class NetworkClient
    {
        #region Event

        /// <summary>
        /// The root accepted the handshake (raised again when the connection is recovered).
        /// </summary>
        public event EventHandler ConnectionCertCompleted;

        #endregion

        #region Field

        private readonly object m_lock = new object();
        private TcpClient m_tcp;
        private Stream m_stream;

        #endregion

        #region Property

        /// <summary>
        /// When the root was last heard.
        /// </summary>
        internal DateTime LastReceived { get; private set; }

        #endregion

        #region Method

        /// <summary>
        /// Connects and makes the handshake: the node tells its type and whether it is a pool
        /// connection; an answer is accepted only with autoConnectionCert.
        /// </summary>
        internal void Open(string address, int port, CommandType type, bool pool, bool autoConnectionCert)
        {
            var tcp = new TcpClient();
            try
            {
                tcp.Connect(address, port);
                var stream = tcp.GetStream();
                stream.ReadTimeout = 5000;
                var header = CommandHandlerBase.CreateHeader1(CommandType.Request | type, CommandCode.GetValue("ConnectionCert"), RunType.TCAT_ROOT, CommandDataType.Json, true);
                NetworkCore.Write(stream, new Command(null, header, CommandHandlerBase.SingleJsonN("p", pool)));
                var answer = NetworkCore.Read(stream);
                if (answer == null || answer.Header.HasError || !autoConnectionCert)
                {
                    throw new IOException("The root server's answer to the handshake was not accepted.");
                }
                stream.ReadTimeout = System.Threading.Timeout.Infinite;
                lock (m_lock)
                {
                    m_tcp = tcp;
                    m_stream = stream;
                    LastReceived = DateTime.Now;
                }
            }
            catch
            {
                tcp.Close();
                throw;
            }
        }

        /// <summary>
        /// Reads commands until the connection ends: live-check answers are taken here, the others
        /// go out of NetworkCore.CommandReceived.
        /// </summary>
        internal void Receive()
        {
            Command command;
            while ((command = NetworkCore.Read(m_stream)) != null)
            {
                LastReceived = DateTime.Now;
                if ("LiveCheck" != CommandCode.GetName(command.Header.CommandCode))
                {
                    NetworkCore.OnCommandReceived(this, command);
                }
            }
        }

        internal void Write(Command command)
        {
            lock (m_lock)
            {
                NetworkCore.Write(m_stream, command);
            }
        }

        internal void Close()
        {
            m_tcp?.Close();
        }

        internal void OnConnectionCertCompleted()
        {
            ConnectionCertCompleted?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
