using DalneVex.TCAT.Commands;

namespace DalneVex.TCAT.Net
{
    /// <summary>
    /// How a node's network behaves; NetworkManagerBase.PoolInitialize sets it.
    /// </summary>
    public class SocketPoolConfig
    {
        #region Method

        /// <param name="type">The node's network type, which the handshake tells the root.</param>
        /// <param name="port">Kept for the callers' form: a client is given its port by Connect.</param>
        public static SocketPoolConfig Default(CommandType type, int port)
        {
            return new SocketPoolConfig { Type = type };
        }

        #endregion

        #region Property

        public CommandType Type { get; private set; }

        /// <summary>
        /// Accept the root's answer to the handshake.
        /// </summary>
        public bool AutoConnectionCert { get; set; }

        public bool UsedSenderPool { get; set; }

        public int SocketPoolCount { get; set; }

        public bool UsedLiveCheck { get; set; }

        public bool LiveCheckConnectToStart { get; set; }

        /// <summary>
        /// Seconds between live checks (at least 5).
        /// </summary>
        public int LiveCheckInterval { get; set; }

        public bool UsedConnectionRetry { get; set; }

        public int LiveCheckMaxRetryCount { get; set; }

        /// <summary>
        /// Seconds without anything heard before the connection counts as lost (at least 5).
        /// </summary>
        public int LiveCheckReceiveTimeout { get; set; }

        /// <summary>
        /// Seconds between two tries to connect again.
        /// </summary>
        public int LiveCheckRetryInterval { get; set; }

        #endregion
    }
}
