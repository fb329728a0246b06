/*
 * Sends lock, web-lock, printer-lock and power-control commands from a monitoring station to
 * selected student tablets, and handles both ends of each lock exchange. In Monitoring mode, Lock,
 * WebLock and PrinterLock each send either the lock or the unlock request, chosen by a flag and
 * addressed to the students' attendance network codes. DoPowerControl sends a Notify carrying an
 * operation number. In NetworkTablet mode, each *Proc handler reports the new state to "main" as
 * ChangeStudentState and answers with a SUCCEEDED default response. Back in Monitoring mode, the
 * same handler reports each response as ChangeStudentStateResponsed, together with the responding
 * tablet's network code.
 */
namespace IsCommonTcp.Commands
{
    using System.Collections.Generic;
    using System.Linq;

    using DalneVex.TCAT.Commands;
    using DalneVex.TCAT.Commands.Headers;
    using DalneVex.TCAT.Data;
    using DalneVex.TCAT.Data.JsonData;

    using IsCommonData.Const;
    using IsCommonData.Model;
    using IsCommonTcp.EventArgs;

    /// <summary>
    /// Management-side command handler built on ManagementHandler, which provides RunMode,
    /// GetSerialNo, Debug, CreateHeader1, Send, Talk and SendDefaultResponse.
    /// </summary>
    internal class InternalManagementCommandHandler : ManagementHandler
    {
        public InternalManagementCommandHandler(CommandManagerBase manager)
            : base(manager)
        {
            this.Debug(CommandLevel.Line, "MAN_", 0, "BEGIN", "InternalManagementCommandHandler");
        }

        #region Method
        #region For Monitoring
        /// <summary>
        /// enable chooses between two different commands, "Lock" or "UnLock"; message is sent only
        /// with the lock, and only the tablets of the given students are addressed.
        /// </summary>
        public void Lock(bool enable, string message, TabletUser[] students)
        {
            if (RunType.Monitoring == this.RunMode)
            {
                // The command variable is declared outside the branches, but each branch builds
                // and sends its own command and its own serial.
                Command c;
                if (enable)
                {
                    #region Lock On
                    var serial = GetSerialNo("Lock");
                    this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "Lock");

                    // The lock request carries a body and is typed Json, while the unlock and the
                    // other lock requests are typed TextJson with an empty body.
                    var header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)CommandType.Request), CommandCode.GetValue("Lock"), RunType.NetworkTablet, CommandDataType.Json, true);
                    header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                    var body = new List<KeyValuePair<string, object>>();
                    // LockProc reads the message back from key "v" with 'as string'.
                    body.Add(Command.KV("v", message));
                    c = new Command(this, header, body.ToArray());
                    this.Send(c);

                    this.Debug(CommandLevel.Method, "MAN_", serial, "END", "Lock");
                    #endregion Lock On
                }
                else
                {
                    #region Lock Off
                    // The serial and the debug lines use "UnLock", so the log shows the command
                    // actually sent, not the method name.
                    var serial = GetSerialNo("UnLock");
                    this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "UnLock");

                    var header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)CommandType.Request), CommandCode.GetValue("UnLock"), RunType.NetworkTablet, CommandDataType.TextJson, true);
                    header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                    // UnLock carries no data; the tablet switches state from the command code
                    // alone.
                    c = new Command(this, header, string.Empty);
                    this.Send(c);

                    this.Debug(CommandLevel.Method, "MAN_", serial, "END", "UnLock");
                    #endregion Lock Off
                }
            }
        }

        /// <summary>
        /// Sends "WebLock" or "UnWebLock" to the students' tablets; neither command carries data.
        /// </summary>
        public void WebLock(bool enable, TabletUser[] students)
        {
            if (RunType.Monitoring == this.RunMode)
            {
                Command c;
                if (enable)
                {
                    var serial = GetSerialNo("WebLock");
                    this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "WebLock");

                    // Like every request in this file, the type is the RunMode byte OR-ed with the
                    // Request flag, and the target is NetworkTablet.
                    var header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)CommandType.Request), CommandCode.GetValue("WebLock"), RunType.NetworkTablet, CommandDataType.TextJson, true);
                    header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                    c = new Command(this, header, string.Empty);
                    this.Send(c);

                    this.Debug(CommandLevel.Method, "MAN_", serial, "END", "WebLock");
                }
                else
                {
                    var serial = GetSerialNo("UnWebLock");
                    this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "UnWebLock");

                    var header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)CommandType.Request), CommandCode.GetValue("UnWebLock"), RunType.NetworkTablet, CommandDataType.TextJson, true);
                    header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                    c = new Command(this, header, string.Empty);
                    this.Send(c);

                    this.Debug(CommandLevel.Method, "MAN_", serial, "END", "UnWebLock");
                }
            }
        }

        /// <summary>
        /// Sends "PrinterLock" or "UnPrinterLock" to the students' tablets, with the same shape as
        /// WebLock.
        /// </summary>
        public void PrinterLock(bool enable, TabletUser[] students)
        {
            if (RunType.Monitoring == this.RunMode)
            {
                Command c;
                if (enable)
                {
                    var serial = GetSerialNo("PrinterLock");
                    this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "PrinterLock");

                    var header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)CommandType.Request), CommandCode.GetValue("PrinterLock"), RunType.NetworkTablet, CommandDataType.TextJson, true);
                    header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                    c = new Command(this, header, string.Empty);
                    this.Send(c);

                    this.Debug(CommandLevel.Method, "MAN_", serial, "END", "PrinterLock");
                }
                else
                {
                    var serial = GetSerialNo("UnPrinterLock");
                    this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "UnPrinterLock");

                    var header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)CommandType.Request), CommandCode.GetValue("UnPrinterLock"), RunType.NetworkTablet, CommandDataType.TextJson, true);
                    header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                    c = new Command(this, header, string.Empty);
                    this.Send(c);

                    this.Debug(CommandLevel.Method, "MAN_", serial, "END", "UnPrinterLock");
                }
            }
        }

        /// <summary>
        /// Sends a power-control Notify carrying operation under key "v"; students defaults to null
        /// and is passed on to GetAttendanceStudentNetCode as it is.
        /// </summary>
        public void DoPowerControl(int operation, TabletUser[] students = null)
        {
            if (RunType.Monitoring == this.RunMode)
            {
                var serial = GetSerialNo("PowerControl");
                this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "PowerControl");

                // Unlike the other commands, the command code is a numeric literal rather than a
                // CommandCode.GetValue lookup, and the type is Notify, so the tablets do not send
                // a response.
                var header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)CommandType.Notify), 0x08000009u, RunType.NetworkTablet, CommandDataType.Json, true);
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                var body = new List<KeyValuePair<string, object>>();
                // The operation number goes out as it is; its meaning is not interpreted here.
                body.Add(Command.KV("v", operation));
                var c = new Command(this, header, body.ToArray());
                this.Send(c);

                this.Debug(CommandLevel.Method, "MAN_", serial, "END", "PowerControl");
            }
        }
        #endregion For Monitoring
        #endregion Method
        #region Process Command
        #region For NetworkTablet
        /// <summary>
        /// Both ends of "Lock": on a tablet it applies the lock and answers; on the monitoring
        /// station it records which tablet answered.
        /// </summary>
        public void LockProc(object sender, ICommandEventArgs e)
        {
            // Unlike the course handlers, the serial and BEGIN line are produced before the mode
            // check, so they are logged in any mode.
            var serial = GetSerialNo("LockProc");
            this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "LockProc");

            if (RunType.NetworkTablet == this.RunMode)
            {
                // The message is taken from "v"; a missing or non-string value leaves it null.
                var message = e.GetJsonValue()["v"] as string;
                // "main" receives the state and the message, in that order.
                this.Talk("main", "ChangeStudentState", this, new object[] { StudentStateType.Lock, message }, "LockProc");
                // The SUCCEEDED response is sent after "main" has been told of the lock.
                this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
                e.Handled = true;
            }
            else if (RunType.Monitoring == this.RunMode)
            {
                // Only responses are handled; this early return also skips the END debug line and
                // leaves Handled unset.
                if (!e.IsResponse) return;

                // The header is cast to CommandHeaderVer1 to read NetworkCode; a header of another
                // type throws InvalidCastException.
                var header = (CommandHeaderVer1)e.Header;
                // The network code identifies which tablet confirmed, so "main" can update that
                // one student.
                this.Talk("main", "ChangeStudentStateResponsed", this, new object[] { header.NetworkCode, StudentStateType.Lock }, "LockProc");
                e.Handled = true;
            }
            this.Debug(CommandLevel.Method, "MAN_", serial, "END", "LockProc");
        }

        /// <summary>
        /// Same two-sided flow as LockProc for "UnLock", but with no message: "main" receives an
        /// empty string in its place.
        /// </summary>
        public void UnLockProc(object sender, ICommandEventArgs e)
        {
            var serial = GetSerialNo("UnLockProc");
            this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "UnLockProc");

            if (RunType.NetworkTablet == this.RunMode)
            {
                this.Talk("main", "ChangeStudentState", this, new object[] { StudentStateType.Unlock, string.Empty }, "UnLockProc");
                this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
                e.Handled = true;
            }
            else if (RunType.Monitoring == this.RunMode)
            {
                if (!e.IsResponse) return;

                var header = (CommandHeaderVer1)e.Header;
                this.Talk("main", "ChangeStudentStateResponsed", this, new object[] { header.NetworkCode, StudentStateType.Unlock }, "UnLockProc");
                e.Handled = true;
            }
            this.Debug(CommandLevel.Method, "MAN_", serial, "END", "UnLockProc");
        }

        /// <summary>
        /// Same two-sided flow for "WebLock", reporting StudentStateType.WebLock.
        /// </summary>
        public void WebLockProc(object sender, ICommandEventArgs e)
        {
            var serial = GetSerialNo("WebLockProc");
            this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "WebLockProc");

            if (RunType.NetworkTablet == this.RunMode)
            {
                this.Talk("main", "ChangeStudentState", this, new object[] { StudentStateType.WebLock, string.Empty }, "WebLockProc");
                this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
                e.Handled = true;
            }
            else if (RunType.Monitoring == this.RunMode)
            {
                if (!e.IsResponse) return;

                var header = (CommandHeaderVer1)e.Header;
                this.Talk("main", "ChangeStudentStateResponsed", this, new object[] { header.NetworkCode, StudentStateType.WebLock }, "WebLockProc");
                e.Handled = true;
            }
            this.Debug(CommandLevel.Method, "MAN_", serial, "END", "WebLockProc");
        }

        /// <summary>
        /// Same two-sided flow for "UnWebLock", reporting StudentStateType.WebUnlock.
        /// </summary>
        public void UnWebLockProc(object sender, ICommandEventArgs e)
        {
            var serial = GetSerialNo("UnWebLockProc");
            this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "UnWebLockProc");

            if (RunType.NetworkTablet == this.RunMode)
            {
                this.Talk("main", "ChangeStudentState", this, new object[] { StudentStateType.WebUnlock, string.Empty }, "UnWebLockProc");
                this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
                e.Handled = true;
            }
            else if (RunType.Monitoring == this.RunMode)
            {
                if (!e.IsResponse) return;

                var header = (CommandHeaderVer1)e.Header;
                this.Talk("main", "ChangeStudentStateResponsed", this, new object[] { header.NetworkCode, StudentStateType.WebUnlock }, "UnWebLockProc");
                e.Handled = true;
            }
            this.Debug(CommandLevel.Method, "MAN_", serial, "END", "UnWebLockProc");
        }

        /// <summary>
        /// Same two-sided flow for "PrinterLock", reporting StudentStateType.PrinterLock.
        /// </summary>
        public void PrinterLockProc(object sender, ICommandEventArgs e)
        {
            var serial = GetSerialNo("PrinterLockProc");
            this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "PrinterLockProc");

            if (RunType.NetworkTablet == this.RunMode)
            {
                this.Talk("main", "ChangeStudentState", this, new object[] { StudentStateType.PrinterLock, string.Empty }, "PrinterLockProc");
                this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
                e.Handled = true;
            }
            else if (RunType.Monitoring == this.RunMode)
            {
                if (!e.IsResponse) return;

                var header = (CommandHeaderVer1)e.Header;
                this.Talk("main", "ChangeStudentStateResponsed", this, new object[] { header.NetworkCode, StudentStateType.PrinterLock }, "PrinterLockProc");
                e.Handled = true;
            }
            this.Debug(CommandLevel.Method, "MAN_", serial, "END", "PrinterLockProc");
        }

        /// <summary>
        /// Same two-sided flow for "UnPrinterLock", reporting StudentStateType.PrinterUnlock.
        /// </summary>
        public void UnPrinterLockProc(object sender, ICommandEventArgs e)
        {
            var serial = GetSerialNo("UnPrinterLockProc");
            this.Debug(CommandLevel.Method, "MAN_", serial, "BEGIN", "UnPrinterLockProc");

            if (RunType.NetworkTablet == this.RunMode)
            {
                this.Talk("main", "ChangeStudentState", this, new object[] { StudentStateType.PrinterUnlock, string.Empty }, "UnPrinterLockProc");
                this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
                e.Handled = true;
            }
            else if (RunType.Monitoring == this.RunMode)
            {
                if (!e.IsResponse) return;

                var header = (CommandHeaderVer1)e.Header;
                this.Talk("main", "ChangeStudentStateResponsed", this, new object[] { header.NetworkCode, StudentStateType.PrinterUnlock }, "UnPrinterLockProc");
                e.Handled = true;
            }
            this.Debug(CommandLevel.Method, "MAN_", serial, "END", "UnPrinterLockProc");
        }
        #endregion For NetworkTablet
        #endregion Process Command
    }
}
