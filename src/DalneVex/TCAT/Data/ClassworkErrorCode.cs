namespace DalneVex.TCAT.Data
{
    /// <summary>
    /// The root server's answer to a course or attendance request.
    /// </summary>
    public enum ClassworkErrorCode
    {
        None = 0,
        SUCCESS = None,
        OK = None,
        AlreadyStarted = 1,

        /// <summary>
        /// No course runs.
        /// </summary>
        NoneCourse = 6,

        /// <summary>
        /// The student is not in the course.
        /// </summary>
        NoStudent = 8,
    }
}
