/*
 * Abstract base for command handlers tied to a target code. It builds outgoing headers whose
 * command code comes from the calling method's name. It forwards received and completed
 * notifications through Talk under names derived from "Proc" method names. It sends response
 * commands: in root mode it builds a NOTICE response header itself, and in other modes it hands
 * off to SendDefaultResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Timers;

using Newtonsoft.Json;

using DalneVex.TCAT;
using DalneVex.TCAT.Data;
using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Net;
using DalneVex.TCAT.Commands.Headers;

using IsCommonData.Model;

namespace IsCommonTcp.Commands
{
    abstract class TcpCommandHandlerBase : global::DalneVex.TCAT.Commands.TcpCommandHandler
    {
        #region Contructors
        public TcpCommandHandlerBase(CommandManagerBase manager, UInt32 target)
            : base(manager)
        {
            Target = target;
        }
        #endregion
        #region Methods
        #region CreateHeader
        protected CommandHeaderVer1 CreateHeader(
            CommandType cmdType,
            RunType destType,
            CommandDataType dataType,
            Boolean required,
            IEnumerable<TabletUser> targets,
            [CallerMemberName]String action = "")
        {
            // With action left to CallerMemberName, the command code is looked up by the name of
            // the method that called CreateHeader.
            var cmdcode = CommandCode.GetValue(action);
            var header = CreateHeader1(cmdType, cmdcode, destType, dataType, required);
            // The targets are materialised and translated into student network codes, which become
            // the header's addressed users.
            header.AddUsers(CommandManager.Manager.GetSelectedStudentNetCode(targets.ToArray()));

            return header;
        }

        #endregion
        #region ReceivedTalk Method
        /// <summary>
        /// Talks
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="arguments"></param>
        protected void ReceivedTalk(String group, Object owner, IEnumerable<Object> arguments,
            [CallerMemberName]String proc = "")
        {
            // A null argument sequence is passed on as a null array, not an empty one.
            Object[] args = ((arguments == null) ? null : arguments.ToArray());
            // The talk name is the caller's name with every "Proc" replaced, so LockProc becomes
            // LockReceived. CompletedTalk does the same, giving LockCompleted.
            Talk(group, proc.Replace("Proc", "Received"), this, args, "ReceivedTalk");
        }
        protected void CompletedTalk(String group, Object owner, IEnumerable<Object> arguments,
            [CallerMemberName]String proc = "")
        {
            Object[] args = ((arguments == null) ? null : arguments.ToArray());
            Talk(group, proc.Replace("Proc", "Completed"), this, args, "CompletedTalk");
        }
        #endregion
        #region SendResponse
        protected void SendResponse(ICommandEventArgs e, Int16 responseCode)
        {
            // Only the root builds the response header by hand. Every other run mode goes to
            // SendDefaultResponse.
            if (RunType.TCAT_ROOT == RunMode)
            {
                // Gets a header to send.
                var header = e.Header as CommandHeaderVer1;
                // A header that is not CommandHeaderVer1 is only traced, and no response is sent.
                if (header == null)
                {
                    Trace.TraceWarning("TcpCommandHandlerBase::SendResponse() Detects unexpected TCP header.");
                    return;
                }

                // The response reuses the incoming command code, combines NOTICE with the current
                // run mode, and is addressed to the sender's run type.
                var headerR = CreateHeader1(
                    CommandType.NOTICE | (CommandType)RunMode,
                    header.CommandCode,
                    e.GetSenderType(),
                    CommandDataType.RESPONSE,
                    true);
                // Copying the request's unique ID and the response code ties this response to the
                // command being answered.
                headerR.UniqueId = e.UniqueID;
                headerR.ResponseCode = responseCode;

                // Only a student sender gets its network code added as an explicit recipient.
                if (e.IsStudent)
                {
                    headerR.AddUser(header.NetworkCode);
                }
                var response = new Command(this, headerR, String.Empty);
                Send(response, -1, false);
                return;
            }

            // Sends a response command which has result data.
            SendDefaultResponse(e, responseCode);
        }

        protected void SendResponse(ICommandEventArgs e, Boolean succeeded)
        {
            // Maps true to CommandResponse.SUCCEEDED and false to FAILED, then reuses the Int16
            // overload.
            SendResponse(e, (Int16)(succeeded ? CommandResponse.SUCCEEDED : CommandResponse.FAILED));
        }
        #endregion
        #endregion
    }
}
