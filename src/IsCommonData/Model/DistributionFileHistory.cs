/*
 * Records one distributed file: its name, where it was sent and when, and how recovery tries to
 * save it.
 */
using System;

namespace IsCommonData.Model
{
    /// <summary>
    /// A distributed file to recover.
    /// </summary>
    public class DistributionFileHistory
    {
        #region Property

        public string FileName { get; set; }

        public string DistributionPath { get; set; }

        public DateTime DisributionDate { get; set; }

        /// <summary>
        /// These TrySave values are plain properties with no range checks, so zero or negative
        /// counts pass through unchanged.
        /// </summary>
        public bool RecoveryTrySave { get; set; }

        public int TrySaveWaitCount { get; set; }

        public int TrySaveWaitInterval { get; set; }

        #endregion
    }
}
