/*
 * Runs a node's connection to the root server. Connect opens the main connection and starts a
 * receive thread for it. StartPool then adds sender connections and starts the periodic live
 * check. Send picks a connection for each command. When the receive loop ends or throws, Lost
 * reports "Disconnected" through Talk, closes the pool and the timer, and tries to reconnect the
 * same client object. m_lock guards m_client, m_pool and m_liveCheck, which the caller, receive
 * and timer threads all share.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

using DalneVex.TCAT.Commands;

namespace DalneVex.TCAT.Net
{
    /// <summary>
    /// A node's network: its connection to the root server, the sender pool, the live check and the
    /// retries after a lost connection.
    /// </summary>
    public abstract class NetworkManagerBase
    {
        #region Field

        /// <summary>
        /// Floor, in seconds, for both the live check interval and the receive timeout.
        /// </summary>
        private const int MinimumSeconds = 5;

        private readonly object m_lock = new object();
        private readonly List<NetworkClient> m_pool = new List<NetworkClient>();
        private readonly SocketPoolConfig m_config;
        private NetworkClient m_client;
        private Timer m_liveCheck;
        private string m_address;
        private int m_port;
        /// <summary>
        /// Set by Close and cleared by Connect; the retry loop in Lost checks it after each sleep
        /// so that a closed manager stops reconnecting.
        /// </summary>
        private bool m_closed;

        #endregion

        #region Constructor

        protected NetworkManagerBase(SocketPoolConfig config)
        {
            // The subclass fills the config before it is stored; registering as
            // NetworkCore.Manager routes every NetworkCore.Send through this instance.
            PoolInitialize(config);
            m_config = config;
            NetworkCore.Manager = this;
        }

        #endregion

        #region Property

        /// <summary>
        /// The group code that the root gave at login.
        /// </summary>
        public short PoolGroupCode { get; set; }

        #endregion

        #region Hooks

        /// <summary>
        /// Sets the configuration before the network starts.
        /// </summary>
        protected abstract void PoolInitialize(SocketPoolConfig config);

        protected abstract void OnConnectFailure(object sender, EventArgs e);

        protected abstract void OnRetryCountOver(object sender, EventArgs e);

        public abstract void Talk(string group, string action, object owner, object[] data, [CallerMemberName] string caller = "");

        #endregion

        #region Method

        /// <summary>
        /// Connects to the root; handler (an EventHandler) is raised as the client's
        /// ConnectionCertCompleted, a failure goes to OnConnectFailure.
        /// </summary>
        public void Connect(string address, int port, Delegate handler)
        {
            var client = new NetworkClient();
            // A handler that is not an EventHandler becomes null here, so nothing is subscribed.
            client.ConnectionCertCompleted += handler as EventHandler;
            m_address = address;
            m_port = port;
            m_closed = false;
            try
            {
                Open(client);
            }
            catch (Exception ex)
            {
                // On failure the completion event is not raised, and m_client stays as it was.
                OnConnectFailure(client, new ErrorEventArgs(ex));
                return;
            }
            client.OnConnectionCertCompleted();
        }

        /// <summary>
        /// Opens the sender pool and starts the live check.
        /// </summary>
        public void StartPool()
        {
            lock (m_lock)
            {
                // Only opens pool connections once the main connection exists. It stops at the
                // first failure, so the pool may hold fewer than SocketPoolCount connections; a
                // later call adds the missing ones.
                while (m_config.UsedSenderPool && m_client != null && m_pool.Count < m_config.SocketPoolCount)
                {
                    var pool = new NetworkClient();
                    try
                    {
                        pool.Open(m_address, m_port, m_config.Type, true, m_config.AutoConnectionCert);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("NetworkManagerBase::StartPool() ERR[{0}].", ex.Message);
                        break;
                    }
                    m_pool.Add(pool);
                }
            }
            StartLiveCheck();
        }

        /// <summary>
        /// Ends the connection, the pool and the live check.
        /// </summary>
        public void Close()
        {
            NetworkClient client;
            lock (m_lock)
            {
                // Clearing m_client under the lock makes Lost, running on the receive thread, see
                // a different client and return, so "Disconnected" is reported once and no retry
                // starts.
                m_closed = true;
                client = m_client;
                m_client = null;
            }
            Stop();
            if (client != null)
            {
                client.Close();
                Talk(null, "Disconnected", this, new object[] { client, new ErrorEventArgs("closed", false) });
            }
        }

        /// <summary>
        /// Sends on the pool (one connection a command code, to keep each code's order), else on
        /// the connection. A pool connection that fails leaves the pool (StartPool opens it anew)
        /// and the command goes on the others.
        /// </summary>
        internal void Send(Command command)
        {
            NetworkClient client;
            lock (m_lock)
            {
                // The code decides the pool slot. With two pool connections, an odd code such as
                // 0x07000003 always goes to m_pool[1], so commands with that code stay in order on
                // one stream.
                client = (m_pool.Count > 0) ? m_pool[(int)(command.Header.CommandCode % m_pool.Count)] : m_client;
            }
            if (client == null)
            {
                Trace.TraceWarning("NetworkManagerBase::Send() not connected: CODE[0x{0:X8}] dropped.", command.Header.CommandCode);
                return;
            }

            try
            {
                client.Write(command);
            }
            catch (Exception ex)
            {
                Trace.TraceError("NetworkManagerBase::Send() CODE[0x{0:X8}] ERR[{1}].", command.Header.CommandCode, ex.Message);
                lock (m_lock)
                {
                    // Only a failed pool connection is retried. A failed main connection drops the
                    // command, and its receive thread handles the loss.
                    if (!m_pool.Remove(client))
                    {
                        return;
                    }
                }
                client.Close();
                // Each retry removes one pool connection, so the recursion ends. Once the pool is
                // empty, the command falls back to m_client.
                Send(command);
            }
        }

        private void Open(NetworkClient client)
        {
            // m_client is set only after the handshake succeeds, so a failed Open leaves it
            // unchanged.
            client.Open(m_address, m_port, m_config.Type, false, m_config.AutoConnectionCert);
            lock (m_lock)
            {
                m_client = client;
            }
            new Thread(() => Receive(client)) { IsBackground = true, Name = "NetworkClient" }.Start();
            // Without this flag, the live check starts only when StartPool is called.
            if (m_config.LiveCheckConnectToStart)
            {
                StartLiveCheck();
            }
        }

        private void Receive(NetworkClient client)
        {
            Exception error = null;
            try
            {
                client.Receive();
            }
            catch (Exception ex)
            {
                error = ex;
            }
            // Reached both at a clean end of stream (error null) and on a read error, including
            // the close made by LiveCheck.
            Lost(client, error);
        }

        /// <summary>
        /// A lost connection: "Disconnected" to the hub, then, with UsedConnectionRetry, new tries.
        /// </summary>
        private void Lost(NetworkClient client, Exception error)
        {
            lock (m_lock)
            {
                // Ignores the loss of a connection that Close or a later Open has already
                // replaced.
                if (m_client != client)
                {
                    return;
                }
                m_client = null;
            }
            Stop();
            client.Close();
            Talk(null, "Disconnected", this, new object[] { client, (error == null) ? new ErrorEventArgs("The root server closed the connection.", true) : new ErrorEventArgs(error) });

            if (!m_config.UsedConnectionRetry)
            {
                return;
            }
            // Retries run on the dying receive thread. With the TcpSetting defaults (3 tries, 5 s
            // apart), OnRetryCountOver comes after about 15 s of sleeping plus the failed
            // connects.
            for (int i = 0; i < m_config.LiveCheckMaxRetryCount; i++)
            {
                Thread.Sleep(m_config.LiveCheckRetryInterval * 1000);
                if (m_closed)
                {
                    return;
                }
                try
                {
                    // Reuses the same client object, so handlers subscribed in Connect fire again.
                    // A successful Open starts a new receive thread; the pool and timer are
                    // reopened only by LiveCheckConnectToStart or a new StartPool.
                    Open(client);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("NetworkManagerBase::Lost() RETRY[{0}] ERR[{1}].", i + 1, ex.Message);
                    continue;
                }
                client.OnConnectionCertCompleted();
                return;
            }
            OnRetryCountOver(client, EventArgs.Empty);
        }

        private void StartLiveCheck()
        {
            lock (m_lock)
            {
                // The null check keeps repeated calls from StartPool and Open from creating a
                // second timer.
                if (m_config.UsedLiveCheck && m_liveCheck == null)
                {
                    // A LiveCheckInterval of 3 becomes 5 s, that is 5000 ms, used as both the
                    // first delay and the period.
                    var interval = Math.Max(MinimumSeconds, m_config.LiveCheckInterval) * 1000;
                    m_liveCheck = new Timer(LiveCheck, null, interval, interval);
                }
            }
        }

        /// <summary>
        /// Pings the root; nothing heard for LiveCheckReceiveTimeout counts as a lost connection.
        /// </summary>
        private void LiveCheck(object state)
        {
            // Read without the lock on the timer thread; a stale value only makes this tick act on
            // a connection that Lost is already handling.
            var client = m_client;
            if (client == null)
            {
                return;
            }
            // LastReceived moves on any received command, including live check answers that
            // Receive does not pass on. With the default of 15, three silent 5-second ticks end
            // the connection.
            if ((DateTime.Now - client.LastReceived).TotalSeconds >= Math.Max(MinimumSeconds, m_config.LiveCheckReceiveTimeout))
            {
                Trace.TraceWarning("NetworkManagerBase::LiveCheck() the root server does not answer.");
                // Closing makes the blocked read in Receive end, so Lost does the reporting and
                // retrying.
                client.Close();
                return;
            }

            var header = CommandHandlerBase.CreateHeader1(CommandType.Request | m_config.Type, CommandCode.GetValue("LiveCheck"), Data.RunType.TCAT_ROOT, CommandDataType.None, false);
            try
            {
                // An empty body with CommandDataType.None. A write error is only logged; the
                // timeout check on a later tick detects the loss.
                client.Write(new Command(null, header, string.Empty));
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("NetworkManagerBase::LiveCheck() ERR[{0}].", ex.Message);
            }
        }

        /// <summary>
        /// Stops the live check and closes the pool.
        /// </summary>
        private void Stop()
        {
            lock (m_lock)
            {
                m_liveCheck?.Dispose();
                m_liveCheck = null;
                // The pool is emptied so that Send falls back to m_client, and StartPool can
                // rebuild the pool after a reconnect.
                m_pool.ForEach(pool => pool.Close());
                m_pool.Clear();
            }
        }

        #endregion
    }
}
