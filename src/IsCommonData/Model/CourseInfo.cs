/*
 * Holds one scheduled period for a class as plain settable values: grade, class, subject and
 * period numbers, and the date.
 */
using System;

namespace IsCommonData.Model
{
    /// <summary>
    /// A course (class period).
    /// </summary>
    public class CourseInfo
    {
        #region Property

        public int GradeId { get; set; }

        public int ClassId { get; set; }

        public int SubjectId { get; set; }

        public int PeriodId { get; set; }

        /// <summary>
        /// The time of day in this DateTime is kept as given.
        /// </summary>
        public DateTime CourseDate { get; set; }

        #endregion
    }
}
