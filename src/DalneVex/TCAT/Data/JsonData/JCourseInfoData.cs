using System.Collections.Generic;

namespace DalneVex.TCAT.Data.JsonData
{
    /// <summary>
    /// A course as it travels: StartCourse and SendCourseInfo.
    /// </summary>
    public class JCourseInfoData
    {
        #region Property

        public int GradeId { get; set; }

        public int ClassId { get; set; }

        public int SubjectId { get; set; }

        public int PeriodId { get; set; }

        public string CourseDate { get; set; }

        /// <summary>
        /// SysUserIds of the course's students.
        /// </summary>
        public IList<long> StudentList { get; set; }

        public IList<JUserInfoData> UserInfoList { get; set; }

        #endregion
    }
}
