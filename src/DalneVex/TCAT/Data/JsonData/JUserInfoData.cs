namespace DalneVex.TCAT.Data.JsonData
{
    /// <summary>
    /// A student as it travels.
    /// </summary>
    public class JUserInfoData
    {
        #region Property

        public long SysUserId { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// The network code of a logged-in student (JStudentNetList).
        /// </summary>
        public byte NetworkCode { get; set; }

        #endregion
    }
}
