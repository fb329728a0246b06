/*
 * Describes one classroom user with a numeric system id, a string user id, name parts and student
 * numbers.
 */
namespace IsCommonData.Model
{
    /// <summary>
    /// A user of the classroom.
    /// </summary>
    public class User
    {
        #region Property

        public long SysUserId { get; set; }

        public string UserId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// FullName is stored separately rather than built from FirstName and LastName, so the
        /// three can differ.
        /// </summary>
        public string FullName { get; set; }

        public string StudentNumber { get; set; }

        public string DisplayAttendanceNumber { get; set; }

        #endregion
    }
}
