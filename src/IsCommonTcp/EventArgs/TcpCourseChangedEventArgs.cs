using IsCommonData.Model;
using DalneVex.TCAT.Data;

namespace IsCommonTcp.EventArgs
{
    public class TcpCourseChangedEventArgs : TcpEventArgs
    {
        /// <summary>
        /// Course is always null here, and the error code defaults to SUCCESS unless one is given.
        /// </summary>
        public TcpCourseChangedEventArgs(uint cmd, ClassworkErrorCode errCode = ClassworkErrorCode.SUCCESS)
        {
            Cmd = cmd;
            ErrCode = errCode;
            Course = null;
        }

        /// <summary>
        /// ErrCode is always SUCCESS here. Report a failure through the other constructor.
        /// </summary>
        public TcpCourseChangedEventArgs(uint cmd, CourseInfo course)
        {
            Cmd = cmd;
            ErrCode = ClassworkErrorCode.SUCCESS;
            Course = course;
        }

        /// <summary>
        /// Returns cmmand of this event
        /// </summary>
        public uint Cmd { get; private set; }

        /// <summary>
        /// Returns error code of this event
        /// </summary>
        public ClassworkErrorCode ErrCode { get; private set; }

        /// <summary>
        /// Returns current <see cref="CourseInfo"/> value
        /// </summary>
        public CourseInfo Course { get; private set; }
    }
}
