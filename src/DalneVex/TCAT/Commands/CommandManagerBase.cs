using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using DalneVex.TCAT.Data;

namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// The command handlers of a node: the hub's "cmd" group (its actions go to the handlers'
    /// public methods) and the dispatcher of received commands to their Procs.
    /// </summary>
    public abstract class CommandManagerBase : ActionHandlerBase
    {
        #region Constructor

        private const string ACTIONHANDLE_GROUPNAME = "cmd";

        private readonly List<CommandHandlerBase> m_handlers = new List<CommandHandlerBase>();

        protected CommandManagerBase()
            : base(ACTIONHANDLE_GROUPNAME)
        {
        }

        #endregion

        #region Property

        public RunType RunMode { get; set; }

        public short GroupCode { get; set; }

        public abstract bool IsDeviceLock { get; protected set; }

        /// <summary>
        /// The node's network code.
        /// </summary>
        public abstract byte MyNetCode { get; protected set; }

        protected internal override IEnumerable<object> Receivers => m_handlers;

        #endregion

        #region Method

        public abstract IStudentNetInfo GetStudentInfoByNetCode(byte netCode);

        public abstract IStudentNetInfo GetStudentInfoById(long id);

        public abstract byte GetStudentNetCode(long id);

        public abstract byte[] GetStudentNetCode(long[] ids);

        public abstract void Talk(string group, string action, object owner, object[] data, [CallerMemberName] string caller = "");

        public void AddCommandHandler(CommandHandlerBase handler)
        {
            m_handlers.Add(handler);
        }

        /// <summary>
        /// Gives a received command to the Proc named after it on the handlers of its code's target;
        /// a code with no Proc is logged and dropped.
        /// </summary>
        protected virtual void OnCommandReceived(object sender, EventArgs e)
        {
            var args = (ICommandEventArgs)e;
            var code = args.Header.CommandCode;
            var name = CommandCode.GetName(code);
            var received = false;
            foreach (var handler in m_handlers.Where(h => name != null && h.Target == (code & 0xFF000000u)))
            {
                var proc = handler.GetType().GetMethod(name + "Proc", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(object), typeof(ICommandEventArgs) }, null);
                if (proc == null)
                {
                    continue;
                }

                received = true;
                try
                {
                    handler.Receive(proc, sender, args);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("CommandManagerBase::OnCommandReceived() PROC[{0}.{1}] ERR[{2}].", handler.GetType().Name, proc.Name, (ex.InnerException ?? ex).ToString());
                }
                if (args.Handled)
                {
                    break;
                }
            }

            if (!received)
            {
                Trace.TraceWarning("CommandManagerBase::OnCommandReceived() CODE[0x{0:X8}] has no Proc: dropped.", code);
            }
        }

        #endregion
    }
}
