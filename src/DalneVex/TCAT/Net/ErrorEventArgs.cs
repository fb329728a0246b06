/*
 * Describes why a connection failed or ended, built either from a caught exception or from a plain
 * message and an error flag.
 */
using System;

namespace DalneVex.TCAT.Net
{
    /// <summary>
    /// Why a connection failed or ended.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        #region Constructor

        /// <summary>
        /// Reads exception.Message first, so a null exception throws; hasError is always true on
        /// this path.
        /// </summary>
        public ErrorEventArgs(Exception exception)
            : this(exception.Message, true)
        {
            Exception = exception;
        }

        public ErrorEventArgs(string message, bool hasError)
        {
            Message = message;
            HasError = hasError;
        }

        #endregion

        #region Property

        /// <summary>
        /// Null when built from a message alone.
        /// </summary>
        public Exception Exception { get; private set; }

        public string Message { get; private set; }

        public bool HasError { get; private set; }

        #endregion
    }
}
