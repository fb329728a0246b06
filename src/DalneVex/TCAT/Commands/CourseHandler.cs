/*
 * Sends the teacher's course requests to the root server and turns the root's answers into "main"
 * actions on the hub. A request goes out through SendRequest. The manager routes the matching
 * reply to the Proc named after the command, because this handler's Target is the Course group. A
 * Proc that acts on a command sets Handled, so the dispatch stops there.
 */
using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;
using DalneVex.TCAT.Data.JsonData;

namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// The course: the teacher's requests to the root server and its answers.
    /// </summary>
    public class CourseHandler : TcpCommandHandler
    {
        #region Constructor

        public CourseHandler(CommandManagerBase manager)
            : base(manager)
        {
            // Course codes are 0x01000000 ORed with a value, so StartCourse is 0x01000001. The
            // manager compares the code's high byte with this target.
            Target = CommandCode.GetTarget("Course");
        }

        #endregion

        #region Method

        protected void StartCourse(JCourseInfoData course)
        {
            SendRequest("StartCourse", course);
        }

        protected void CloseCourse()
        {
            SendRequest("CloseCourse");
        }

        /// <summary>
        /// Asks the root for the logged-in students.
        /// </summary>
        public void StudentStatus()
        {
            SendRequest("StudentStatus");
        }

        #endregion

        #region Process Command

        public void StartCourseProc(object sender, ICommandEventArgs e)
        {
            // A non-response returns here without setting Handled, so later handlers of the Course
            // target still receive it.
            if (!e.IsResponse)
            {
                return;
            }

            // The root's result comes as the header's response code. On failure the body's "e" key
            // also carries the message, which is null when the key is absent.
            var code = (ClassworkErrorCode)e.Header.ResponseCode;
            if (ClassworkErrorCode.SUCCESS == code)
            {
                Talk("main", "StartCourseSuccess", this, new object[] { this, System.EventArgs.Empty });
            }
            else if (ClassworkErrorCode.AlreadyStarted == code)
            {
                Talk("main", "StartCourseAlreadyStarted", this, new object[] { this, System.EventArgs.Empty });
            }
            else
            {
                Talk("main", "StartCourseFailure", this, new object[] { this, new DefaultEventArgs(e.GetJsonValue()["e"] as string, code) });
            }
            e.Handled = true;
        }

        public void CloseCourseProc(object sender, ICommandEventArgs e)
        {
            if (!e.IsResponse)
            {
                return;
            }

            var code = (ClassworkErrorCode)e.Header.ResponseCode;
            if (ClassworkErrorCode.SUCCESS == code)
            {
                Talk("main", "CloseCourseSuccess", this, new object[] { this, System.EventArgs.Empty });
            }
            else
            {
                Talk("main", "CloseCourseFailure", this, new object[] { this, new DefaultEventArgs(e.GetJsonValue()["e"] as string, code) });
            }
            e.Handled = true;
        }

        public void StudentStatusProc(object sender, ICommandEventArgs e)
        {
            if (!e.IsResponse)
            {
                return;
            }

            // The header's network code is passed along with the student list, widened to short.
            var netcode = (short)((CommandHeaderVer1)e.Header).NetworkCode;
            Talk("main", "StudentStatusCompleted", this, new object[] { this, new DefaultEventArgs(null, new object[] { netcode, e.GetJsonValue<JStudentNetList>() }) });
            e.Handled = true;
        }

        /// <summary>
        /// The root tells a student that the course closed.
        /// </summary>
        public void CourseClosedProc(object sender, ICommandEventArgs e)
        {
            // This Proc runs for a notice rather than a response, so it does not check IsResponse.
            Talk("main", "CourseClosed", this, new object[] { this, System.EventArgs.Empty });
            e.Handled = true;
        }

        #endregion
    }
}
