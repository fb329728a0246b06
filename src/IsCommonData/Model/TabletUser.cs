namespace IsCommonData.Model
{
    /// <summary>
    /// A student's tablet as the teacher sees it.
    /// </summary>
    public class TabletUser
    {
        #region Property

        public User User { get; set; }

        /// <summary>
        /// Network code that the root gave at login (0: none).
        /// </summary>
        public byte NetCode { get; set; }

        public bool IsSelected { get; set; }

        public bool InAttendance { get; set; }

        public int GroupId { get; set; }

        public bool IsGroupLeader { get; set; }

        #endregion
    }
}
