using IsCommonData.Const;

namespace IsCommonTcp.EventArgs
{
    public class TcpConnectionChangedEventArgs : TcpEventArgs
    {
        /// <summary>
        /// Both flags default to false, so a plain state change reports neither an error nor an
        /// exceeded retry count.
        /// </summary>
        public TcpConnectionChangedEventArgs(ConnectionState newValue, bool hasError = false, bool hasRetryCountOver = false)
        {
            NewValue = newValue;
            HasError = hasError;
            HasRetryCountOver = hasRetryCountOver;
        }

        public ConnectionState NewValue { get; private set; }

        /// <summary>
        /// Returns status if TCP/IP error occured
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// Returns status if Retry count is over
        /// </summary>
        public bool HasRetryCountOver { get; private set; }
    }
}
