using System;

namespace IsCommonData.Model
{
    /// <summary>
    /// A file sent over TCP.
    /// </summary>
    public class TcpTransFile
    {
        #region Property

        public string FileName { get; set; }

        /// <summary>
        /// FileInfo, ProcessCommand, TeachingMaterial or null.
        /// </summary>
        public Type FileType { get; set; }

        public byte[] FileData { get; set; }

        public bool SavedRun { get; set; }

        public string DistributionDirectoryPath { get; set; }

        #endregion
    }
}
