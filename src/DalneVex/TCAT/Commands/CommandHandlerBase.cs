using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;
using DalneVex.TCAT.Net;

namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// A command handler: it sends commands, and its methods named &lt;command&gt;Proc receive those
    /// whose code has its Target.
    /// </summary>
    public abstract class CommandHandlerBase
    {
        #region Constant

        public const string BEGIN = "BEGIN";
        public const string END = "END";

        #endregion

        #region Field

        private static readonly ConcurrentDictionary<string, int> s_serialNos = new ConcurrentDictionary<string, int>();
        private static int s_uniqueId;

        #endregion

        #region Constructor

        protected CommandHandlerBase(CommandManagerBase manager)
        {
            Manager = manager;
            RegisterEvent();
            RegisterMethod();
        }

        #endregion

        #region Property

        internal CommandManagerBase Manager { get; private set; }

        /// <summary>
        /// The node's role (its manager's).
        /// </summary>
        public RunType RunMode => Manager.RunMode;

        /// <summary>
        /// The high byte of the command codes that the handler receives.
        /// </summary>
        public uint Target { get; set; }

        #endregion

        #region Hooks

        /// <summary>
        /// Called with each received command before its Proc.
        /// </summary>
        protected abstract void InternalProc(Object sender, ICommandEventArgs e, UInt32 code);

        protected abstract void RegisterEvent();

        protected abstract void RegisterMethod();

        #endregion

        #region Method

        /// <param name="code">The command code as text (CommandCode.GetValue).</param>
        /// <param name="required">Kept for the callers' form; nothing reads it.</param>
        public static CommandHeaderVer1 CreateHeader1(CommandType cmdType, string code, RunType destType, CommandDataType dataType, bool required)
        {
            return CreateHeader1(cmdType, uint.Parse(code), destType, dataType, required);
        }

        public static CommandHeaderVer1 CreateHeader1(CommandType cmdType, uint code, RunType destType, CommandDataType dataType, bool required)
        {
            return new CommandHeaderVer1
            {
                CommandType = cmdType,
                CommandCode = code,
                DestType = destType,
                DataType = dataType,
                UniqueId = Interlocked.Increment(ref s_uniqueId),
            };
        }

        /// <summary>
        /// Sends a command with the node's network code.
        /// </summary>
        /// <param name="timeout">Kept for the callers' form: sends do not wait.</param>
        /// <param name="sync">Kept for the callers' form: sends do not wait.</param>
        public void Send(Command command, int timeout = -1, bool sync = false)
        {
            command.Header.NetworkCode = Manager.MyNetCode;
            NetworkCore.Send(command);
        }

        /// <summary>
        /// Sends a request to the root server (the framework's course and attendance commands).
        /// </summary>
        protected void SendRequest(string name, object body = null)
        {
            var header = CreateHeader1(CommandType.Request | (CommandType)RunMode, CommandCode.GetValue(name), RunType.TCAT_ROOT, CommandDataType.Json, true);
            Send((body == null) ? new Command(this, header, string.Empty) : new Command(this, header, body));
        }

        /// <summary>
        /// Answers a request to its sender (a notice or a response gets no answer).
        /// </summary>
        public void SendDefaultResponse(ICommandEventArgs e, short responseCode)
        {
            var received = (CommandHeaderVer1)e.Header;
            if ((received.CommandType & CommandType.Request) == 0)
            {
                return;
            }

            var header = CreateHeader1(CommandType.Response | (CommandType)RunMode, received.CommandCode, e.GetSenderType(), CommandDataType.RESPONSE, false);
            header.UniqueId = e.UniqueID;
            header.ResponseCode = responseCode;
            if (e.IsStudent)
            {
                header.AddUser(received.NetworkCode);
            }
            Send(new Command(this, header, string.Empty));
        }

        public void Talk(string group, string action, object owner, object[] data = null, [CallerMemberName] string caller = "")
        {
            Manager.Talk(group, action, owner, data, caller);
        }

        public void Debug(int level, string prefix, int serialNo, string step, string method)
        {
            Trace.WriteLine(string.Format("[{0}] {1}{2} {3} {4}", level, prefix, serialNo, step, method));
        }

        public void Error(int level, string prefix, int serialNo, string step, string method)
        {
            Trace.TraceError("[{0}] {1}{2} {3} {4}", level, prefix, serialNo, step, method);
        }

        /// <summary>
        /// The next serial number of a method's log lines.
        /// </summary>
        public static int GetSerialNo(string name = "")
        {
            return s_serialNos.AddOrUpdate(name, 1, (key, no) => no + 1);
        }

        public static string GetMethodName([CallerMemberName] string name = "")
        {
            return name;
        }

        /// <summary>
        /// A JSON body of one key.
        /// </summary>
        public static KeyValuePair<string, object>[] SingleJsonN(string key, object value)
        {
            return new[] { Command.KV(key, value) };
        }

        public static int BooleanToInt(bool value)
        {
            return value ? 1 : 0;
        }

        public static bool IntToBoolean(int value)
        {
            return value != 0;
        }

        /// <summary>
        /// Hands a received command to its Proc.
        /// </summary>
        internal void Receive(MethodInfo proc, object sender, ICommandEventArgs e)
        {
            InternalProc(sender, e, e.Header.CommandCode);
            proc.Invoke(this, new[] { sender, e });
        }

        #endregion
    }
}
