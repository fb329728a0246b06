/*
 * Carries the logged-in students of a StudentStatus command, each with its network code.
 */
using System.Collections.Generic;

namespace DalneVex.TCAT.Data.JsonData
{
    /// <summary>
    /// The logged-in students (StudentStatus).
    /// </summary>
    public class JStudentNetList
    {
        #region Property

        public List<JUserInfoData> List { get; set; } = new List<JUserInfoData>();

        #endregion
    }
}
