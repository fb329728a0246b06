/*
 * Wraps the base attendance login and logout for the Controller run mode. Each call is bracketed
 * with BEGIN/END debug lines that share one serial number. It also overrides the login-response
 * hook to turn the reply into a LoginEventArgs plus two hub events. In any other run mode, every
 * method here does nothing, and the response hook leaves the command unhandled.
 */
using System.Threading;
using System.Windows;

using IsCommonData.Const;
using IsCommonData.Model;
using DalneVex.TCAT;
using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;

namespace IsCommonTcp.Commands
{
    internal class InternalAttendanceCommandHandler : AttendanceHandler
    {
        public InternalAttendanceCommandHandler(CommandManagerBase manager) : base(manager)
        {
            Debug(CommandLevel.Line, "ATT_", 0, "BEGIN", "InternalAttendanceCommandHandler");
        }

        /// <summary>
        /// 수강생 출결 로그인 BACK-END
        /// </summary>
        /// <param name="sysUserId"></param>
        /// <param name="userId"></param>
        /// <param name="takeOver"></param>
        public void StudentLoginEx(long sysUserId, string userId, bool takeOver = false)
        {
            if (RunType.Controller == RunMode)
            {
                int sno = CommandHandlerBase.GetSerialNo("StudentLoginEx");
                Debug(CommandLevel.Method, "ATT_", sno, "BEGIN", "StudentLoginEx");

                // Passes straight to the base StudentLogin; the Ex wrapper adds only the run-mode
                // check and logging.
                StudentLogin(sysUserId, userId, takeOver);

                Debug(CommandLevel.Method, "ATT_", sno, "END", "StudentLoginEx");
            }
        }

        /// <summary>
        /// 수강생 출결 로그인 BACK-END
        /// </summary>
        /// <param name="user"></param>
        /// <param name="takeOver"></param>
        public void StudentManualLoginEx(AuthorizedUser user, bool takeOver = false)
        {
            if (RunType.Controller == RunMode)
            {
                int sno = CommandHandlerBase.GetSerialNo("StudentManualLoginEx");
                Debug(CommandLevel.Method, "ATT_", sno, "BEGIN", "StudentManualLoginEx");

                // Takes grade and class from the first authorized entry only. A null user or an
                // empty AuthorizedEntries throws before anything is sent.
                StudentManualLogin(user.SysUserId, user.UserId, user.User.FirstName, user.User.StudentNumber, user.AuthorizedEntries[0].GradeId, user.AuthorizedEntries[0].ClassId, takeOver);

                Debug(CommandLevel.Method, "ATT_", sno, "END", "StudentManualLoginEx");
            }
        }

        /// <summary>
        /// 수강생 출결 로그아웃
        /// </summary>
        /// <param name="sysUserId"></param> 
        public void StudentLogout(long sysUserId)
        {
            if (RunType.Controller == RunMode)
            {
                int sno = CommandHandlerBase.GetSerialNo("StudentLogout");
                Debug(CommandLevel.Method, "ATT_", sno, "BEGIN", "StudentLogout");

                // Calls the parameterless base overload.
                StudentLogout();

                Debug(CommandLevel.Method, "ATT_", sno, "END", "StudentLogout");
            }
        }

        /// <summary>
        /// 수강생 출결 로그인 수신 후 발생 - 오버라이딩
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="sno"></param>
        protected override void InternalStudentLoginCompleted(object sender, ICommandEventArgs e, long sno)
        {
            if (RunType.Controller == RunMode)
            {
                int seqno = CommandHandlerBase.GetSerialNo("InternalStudentLoginCompleted");
                Debug(CommandLevel.Method, "ATT_", seqno, "BEGIN", "InternalStudentLoginCompleted");

                var header = e.Header as CommandHeaderVer1;
                // A header of any other type is reported as a failed login with a fixed message.
                // The command is still marked handled, and the method returns before reading the
                // payload.
                if (header == null)
                {
                    OnStudentLoginCompleted(new LoginEventArgs(-1, "command header is null"));

                    e.Handled = true;
                    Error((int)LogCommon.Error, "ATT_", seqno, "END", "InternalStudentLoginCompleted");
                    return;
                }

                ClassworkErrorCode result = (ClassworkErrorCode)header.ResponseCode;
                LoginEventArgs loginarg = null;
                if (result != ClassworkErrorCode.OK)
                {
                    // On failure, the payload key "e" carries the message text; a non-string value
                    // gives a null message.
                    string message = e.GetJsonValue()["e"] as string;
                    loginarg = new LoginEventArgs(-1, message);
                }
                else
                {
                    long sysuserid = (long)e.GetJsonValue()["c"];
                    string userid = e.GetJsonValue()["u"] as string;
                    // JSON numbers arrive boxed as long, so they must be unboxed as long before
                    // narrowing. Unboxing another type throws InvalidCastException. In an
                    // unchecked context a value over 255 wraps, for example 258 becomes 2.
                    byte usernetcode = (byte)(long)e.GetJsonValue()["r"];
                    byte ruleno = (byte)(long)e.GetJsonValue()["g"];

                    loginarg = new LoginEventArgs(-1, null);

                    // The network event with the code and rule number is pushed first. The thread
                    // then blocks for 100 ms before the main event with the user ids, so listeners
                    // see them in that order.
                    Talk("net", "LoginSuccessNetworkAction", this, new object[] { usernetcode, ruleno });
                    Thread.Sleep(100);
                    Talk("main", "InternalStudentLoginCompletedResponsed", this, new object[] { sysuserid, userid });
                }

                // Both the failure and success paths end here, so the completion callback fires
                // exactly once per Controller response that gets past the header check.
                OnStudentLoginCompleted(loginarg);
                e.Handled = true;
                Debug(CommandLevel.Method, "ATT_", seqno, "END", "InternalStudentLoginCompleted");
            }
        }
    }
}
