/*
 * Carries short text messages from the MCT side to the Controller. SendShortMessage packs the text
 * under "m" and the kind under "t", addressed to attending students only. SendShortMessageProc
 * decodes the same two keys on the Controller and pushes the result to the hub as
 * ShortMessageReceived. The "t" encoding on both sides must stay in step.
 */
using System.Collections.Generic;

using IsCommonData.Const;
using IsCommonData.Model;
using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;

namespace IsCommonTcp.Commands
{
    internal class InternalMessageCommandHandler : MessageHandler
    {
        public InternalMessageCommandHandler(CommandManagerBase manager) : base(manager)
        {
            Debug(CommandLevel.Line, "MSG_", 0, "BEGIN", "InternalDesktopCommandHandler");
        }

        /// <summary>
        /// 단문메시지발송
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        /// <param name="students"></param>
        public void SendShortMessage(string message, MessageType type, TabletUser[] students)
        {
            if (RunType.MCT == RunMode)
            {
                int sno = CommandHandlerBase.GetSerialNo("SendShortMessage");
                Debug(CommandLevel.Method, "MSG_", sno, "BEGIN", "SendShortMessage");

                var header = CreateHeader1(CommandType.Notify | (CommandType)RunMode, CommandCode.GetValue("SendShortMessage"), RunType.Controller, CommandDataType.Json, true);
                // Targets only students who are in attendance and have a nonzero code, whether or
                // not they are selected.
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));
 
                var dataitems = new List<KeyValuePair<string, object>>();
                dataitems.Add(Command.KV("m", message));
                // WARNING is sent as "0" and NOTIFY as "1". Any other MessageType adds no "t" key,
                // and the receiver then treats the message as WARNING.
                if (MessageType.WARNING == type) dataitems.Add(Command.KV("t", "0"));
                else if (MessageType.NOTIFY == type) dataitems.Add(Command.KV("t", "1"));
                var command = new Command(this, header, dataitems.ToArray());
                Send(command);

                Debug(CommandLevel.Method, "MSG_", sno, "END", "SendShortMessage");
            }
        }

        /// <summary>
        /// 단문메시지발송수신
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SendShortMessageProc(object sender, ICommandEventArgs e)
        {
            if (RunType.Controller == RunMode)
            {
                int sno = CommandHandlerBase.GetSerialNo("SendShortMessageProc");
                Debug(CommandLevel.Method, "MSG_", sno, "BEGIN", "SendShortMessageProc");

                string message = e.GetJsonValue()["m"] as string;
                string type = e.GetJsonValue()["t"] as string;

                MessageType msgtype = MessageType.WARNING;
                // Decoding defaults to WARNING. A missing or empty "t" or a "0" gives WARNING, "1"
                // gives NOTIFY, and any other number such as "2" stays WARNING. A non-numeric
                // value makes int.Parse throw FormatException.
                if (string.IsNullOrEmpty(type)) msgtype = MessageType.WARNING;
                else if (int.Parse(type) == 0) msgtype = MessageType.WARNING;
                else if (int.Parse(type) == 1) msgtype = MessageType.NOTIFY;

                Talk("main", "ShortMessageReceived", this, new object[] { message, msgtype });
                e.Handled = true;

                Debug(CommandLevel.Method, "MSG_", sno, "END", "SendShortMessageProc");
            }
        }
    }
}
