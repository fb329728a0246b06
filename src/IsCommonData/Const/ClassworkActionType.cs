/*
 * Maps the course and attendance events onto the TCPCMD codes, so each member's value is that
 * command's code. Notify holds what happens to students and Operation holds course control and
 * login answers. InternalLoginCompleted sits one above
 * SetupActionType.Net.StartupConnectionManager, since both derive from
 * CMD_STARTUP_CONNECTION_MANAGER.
 */
using IsCommonTcp.Const;

namespace IsCommonData.Const
{
    /// <summary>
    /// Event codes of the course and the attendance.
    /// </summary>
    public static class ClassworkActionType
    {
        /// <summary>
        /// Student events: login, logout, a dropped connection and a changed state.
        /// </summary>
        public enum Notify : uint
        {
            EnterStudent = TCPCMD.CMD_ATTENDANCE_LOGIN,
            ExitStudent = TCPCMD.CMD_ATTENDANCE_LOGOUT,
            DiconnectedStudent = TCPCMD.CMD_ATTENDANCE_DISCONNECT,
            StudentState = TCPCMD.CMD_CHANGE_STUDENTSTATE,
        }

        /// <summary>
        /// Course start and close, and one answer per login outcome.
        /// </summary>
        public enum Operation : uint
        {
            StartCourse = TCPCMD.CMD_COURSE_START,
            AlreadyStartedCourse = TCPCMD.CMD_COURSE_ALWAYS_STARTED,
            CloseCourse = TCPCMD.CMD_COURSE_CLOSE,
            StudentStatus = TCPCMD.CMD_STUDENTSTATE,
            LoginCompleted = TCPCMD.CMD_ATTENDANCE_RESPONSE_SUCCESS,
            LoginNoneCourse = TCPCMD.CMD_ATTENDANCE_RESPONSE_NONE,
            LoginNoStudent = TCPCMD.CMD_ATTENDANCE_RESPONSE_NOSTUDENT,
            LoginFailure = TCPCMD.CMD_ATTENDANCE_RESPONSE_UNKNOWN,

            /// <summary>
            /// No TCPCMD constant: a value of its own.
            /// </summary>
            InternalLoginCompleted = TCPCMD.CMD_STARTUP_CONNECTION_MANAGER + 1,
        }
    }
}
