using DalneVex.TCAT.Data;

namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// The attendance: a student's login and logout at the root server, and the root's notices of
    /// them to the teacher.
    /// </summary>
    public abstract class AttendanceHandler : TcpCommandHandler
    {
        #region Constructor

        protected AttendanceHandler(CommandManagerBase manager)
            : base(manager)
        {
            Target = CommandCode.GetTarget("Attendance");
        }

        #endregion

        #region Method

        /// <param name="takeOver">Kept for the callers' form; the root does not read it.</param>
        protected void StudentLogin(long sysUserId, string userId, bool takeOver)
        {
            SendRequest("StudentLogin", new[] { Command.KV("c", sysUserId), Command.KV("u", userId) });
        }

        /// <param name="takeOver">Kept for the callers' form; the root does not read it.</param>
        protected void StudentManualLogin(long sysUserId, string userId, string name, string studentNumber, int gradeId, int classId, bool takeOver)
        {
            SendRequest("StudentManualLogin", new[] { Command.KV("c", sysUserId), Command.KV("u", userId), Command.KV("fn", name), Command.KV("sn", studentNumber), Command.KV("gr", gradeId), Command.KV("cl", classId) });
        }

        protected void StudentLogout()
        {
            SendRequest("StudentLogout");
        }

        /// <summary>
        /// The root's answer to a login reaches here.
        /// </summary>
        protected abstract void InternalStudentLoginCompleted(object sender, ICommandEventArgs e, long sno);

        protected void OnStudentLoginCompleted(LoginEventArgs e)
        {
            Talk("main", "LoginCompleted", this, new object[] { this, e });
        }

        #endregion

        #region Process Command

        public void StudentLoginProc(object sender, ICommandEventArgs e)
        {
            if (e.IsResponse)
            {
                InternalStudentLoginCompleted(sender, e, GetSerialNo("StudentLoginProc"));
            }
        }

        public void StudentManualLoginProc(object sender, ICommandEventArgs e)
        {
            if (e.IsResponse)
            {
                InternalStudentLoginCompleted(sender, e, GetSerialNo("StudentManualLoginProc"));
            }
        }

        public void EnterStudentProc(object sender, ICommandEventArgs e)
        {
            Talk("main", "NotifyEnterStudentEvent", this, new object[] { this, ReadLogin(e) });
            e.Handled = true;
        }

        public void ExitStudentProc(object sender, ICommandEventArgs e)
        {
            Talk("main", "NotifyExitStudentEvent", this, new object[] { this, ReadLogin(e) });
            e.Handled = true;
        }

        public void DiconnectedStudentProc(object sender, ICommandEventArgs e)
        {
            Talk("main", "NotifyStudentDiconnectWait", this, new object[] { this, ReadLogin(e) });
            e.Handled = true;
        }

        /// <summary>
        /// A root's notice: n network code, c SysUserId, ip, u UserId, m manual, fn name, sn number.
        /// </summary>
        private static LoginEventArgs ReadLogin(ICommandEventArgs e)
        {
            var json = e.GetJsonValue();
            return new LoginEventArgs((long)json["c"], null)
            {
                NetworkCode = (byte)(long)json["n"],
                IPAddress = json["ip"] as string,
                UserId = json["u"] as string,
                LoginMode = true.Equals(json["m"]) ? LoginType.Manual : LoginType.Normal,
                StudentName = json["fn"] as string,
                StudentNumber = json["sn"] as string,
            };
        }

        #endregion
    }
}
