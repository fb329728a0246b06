/*
 * Sends and receives a device's battery and radio values. On the Controller,
 * ChangeBatteryRadioInfo packs them as JSON keys "b" and "r" into a Notify command addressed to
 * the MCT side. On receipt, in Controller or MCT mode, the Proc method reads the same keys back.
 * It then pushes them to the hub together with the sender's network code.
 */
using System.Collections.Generic;

using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;

namespace IsCommonTcp.Commands
{
    internal class InternalBatteryRadioCommandHandler : TcpCommandHandler
    {
        public const string PREFIX = "MAN_";

        public InternalBatteryRadioCommandHandler(CommandManagerBase manager) : base(manager)
        {
            Debug(CommandLevel.Line, PREFIX, 0, "BEGIN", "InternalBatteryRadioCommandHandler");
            Target = 0x08000000u;
        }

        /// <summary>
        /// 배터리 라디오 정보 변경발송
        /// </summary>
        /// <param name="battery"></param>
        /// <param name="radio"></param>
        public void ChangeBatteryRadioInfo(int battery, int radio)
        {
            if (RunType.Controller == RunMode)
            {
                int sno = CommandHandlerBase.GetSerialNo("ChangeBatteryRadioInfo");
                Debug(CommandLevel.Method, PREFIX, sno, "BEGIN", "ChangeBatteryRadioInfo");

                // The command type combines Notify with the local run mode, so the receiver can
                // tell which side sent it.
                var header = CreateHeader1(CommandType.Notify | (CommandType)RunMode, CommandCode.GetValue("ChangeBatteryRadioInfo"), RunType.MCT, CommandDataType.Json, false);

                var dataitems = new List<KeyValuePair<string, object>>();
                dataitems.Add(Command.KV("b", battery));
                dataitems.Add(Command.KV("r", radio));
                var command = new Command(this, header, dataitems.ToArray());
                Send(command);

                Debug(CommandLevel.Method, PREFIX, sno, "END", "ChangeBatteryRadioInfo");
            }
        }

        /// <summary>
        /// 배터리 라디오 정보 변경수신
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ChangeBatteryRadioInfoProc(object sender, ICommandEventArgs e)
        {
            if (RunType.Controller == RunMode || RunType.MCT == RunMode)
            {
                int sno = CommandHandlerBase.GetSerialNo("ChangeBatteryRadioInfoProc");
                Debug(CommandLevel.Method, PREFIX, sno, "BEGIN", "ChangeBatteryRadioInfoProc");

                var header= e.Header as CommandHeaderVer1;
                if (header != null)
                {
                    // Parsing through ToString accepts either a boxed number or a numeric string.
                    // A non-integer value throws FormatException, and one outside the int range
                    // throws OverflowException.
                    int battery = int.Parse(e.GetJsonValue()["b"].ToString());
                    int radio = int.Parse(e.GetJsonValue()["r"].ToString());

                    Talk("main", "ChangeBatteryRadioInfoReceived", this, new object[] { header.NetworkCode, battery, radio });
                }
                // Set even when the header is not CommandHeaderVer1, in which case nothing is
                // pushed to the hub.
                e.Handled = true;
                Debug(CommandLevel.Method, PREFIX, sno, "END", "ChangeBatteryRadioInfoProc");
            }
        }
    }
}
