/*
 * Maps the connection manager's setup events onto the TCPCMD codes: course, student and group
 * info, and the manager's startup.
 */
using IsCommonTcp.Const;

namespace IsCommonData.Const
{
    /// <summary>
    /// Event codes of the connection manager.
    /// </summary>
    public static class SetupActionType
    {
        public enum Net : uint
        {
            SendCourseInfo = TCPCMD.CMD_COURSE_INFO,
            SendStudentInfo = TCPCMD.CMD_STUDENT_INFO,
            SendGroupInfo = TCPCMD.CMD_GROUP_INFO,
            /// <summary>
            /// ClassworkActionType.Operation.InternalLoginCompleted is this value plus one.
            /// </summary>
            StartupConnectionManager = TCPCMD.CMD_STARTUP_CONNECTION_MANAGER,
        }
    }
}
