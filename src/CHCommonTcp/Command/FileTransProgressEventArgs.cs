/*
 * Carries the state of one file transfer for an event: its direction flags, the user's id, the
 * percent done, an error flag and the file's information.
 */
using CHCommonTcp.Model;

namespace CHCommonTcp.Command
{
    /// <summary>
    /// Progress of a file transfer.
    /// </summary>
    public class FileTransProgressEventArgs : System.EventArgs
    {
        #region Property

        public bool IsSend { get; set; }

        public bool IsRecieve { get; set; }

        public long SysUserId { get; set; }

        public double Percent { get; set; }

        public bool HasError { get; set; }

        public FileTransInformation File { get; set; }

        #endregion
    }
}
