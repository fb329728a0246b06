namespace IsCommonData.Setting
{
    /// <summary>
    /// Network settings, kept in the working folder (LocalAccess).
    /// </summary>
    public class TcpSetting
    {
        #region Property

        /// <summary>
        /// Number of sender connections in the pool.
        /// </summary>
        public int SocketPoolCount { get; set; } = 2;

        public bool UsedLiveCheck { get; set; } = true;

        public bool LiveCheckConnectToStart { get; set; } = false;

        /// <summary>
        /// Seconds between live checks (at least 5).
        /// </summary>
        public int LiveCheckInterval { get; set; } = 5;

        public bool UsedConnectionRetry { get; set; } = true;

        public int LiveCheckMaxRetryCount { get; set; } = 3;

        /// <summary>
        /// Seconds without anything heard before the connection counts as lost (at least 5).
        /// </summary>
        public int LiveCheckReceiveTimeout { get; set; } = 15;

        /// <summary>
        /// Seconds between two tries to connect again.
        /// </summary>
        public int LiveCheckRetryInterval { get; set; } = 5;

        #endregion
    }
}
