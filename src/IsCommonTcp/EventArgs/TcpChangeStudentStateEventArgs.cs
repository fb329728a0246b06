/*
 * Event arguments carrying a student's new state and an optional message, which defaults to an
 * empty string.
 */
using IsCommonData.Const;

namespace IsCommonTcp.EventArgs
{
    public class TcpChangeStudentStateEventArgs : TcpEventArgs
    {
        public TcpChangeStudentStateEventArgs(StudentStateType state, string message = "")
        {
            State = state;
            Message = message;
        }

        public StudentStateType State { get; private set; }

        public string Message { get; private set; }
    }
}
