/*
 * Maps the teacher's operations onto the TCPCMD codes. Notify holds short messages, application
 * launches and the desktop stream. Operation holds tablet status reports, digital note control and
 * the speed quiz.
 */
using IsCommonTcp.Const;

namespace IsCommonData.Const
{
    /// <summary>
    /// Event codes of the teacher's operations.
    /// </summary>
    public static class TeacherActionType
    {
        public enum Notify : uint
        {
            ShortMessage = TCPCMD.CMD_MESSAGE,
            ExecuteApplication = TCPCMD.CMD_EXECUTEAPPLICATION,
            /// <summary>
            /// The desktop stream uses a start code, an image code and a stop code.
            /// </summary>
            StartDesktop = TCPCMD.CMD_START_SENDDESKTOP,
            SendDesktop = TCPCMD.CMD_IMAGE_SENDDESKTOP,
            StopDesktop = TCPCMD.CMD_STOP_SENDDESKTOP,
        }

        public enum Operation : uint
        {
            ChangeBatteryRadioInfo = TCPCMD.CMD_BATTERY_AND_RADIO,
            ChangeStudentThumbnailInfo = TCPCMD.CMD_STUDENT_THUMBNAIL,
            DigitalNoteControl = TCPCMD.CMD_DIGITALNOTE_CONTROL,
            /// <summary>
            /// The speed quiz uses five codes: preparation, start, stop, buzz and answer.
            /// </summary>
            SpeedQuizPreparationV2 = TCPCMD.CMD_SPEEDQUIZ_PREPARATION,
            SpeedQuizStartV2 = TCPCMD.CMD_SPEEDQUIZ_START,
            SpeedQuizStopV2 = TCPCMD.CMD_SPEEDQUIZ_STOP,
            SpeedQuizBuzzV2 = TCPCMD.CMD_SPEEDQUIZ_BUZZ,
            SpeedQuizAnswerV2 = TCPCMD.CMD_SPEEDQUIZ_ANSWER,
        }
    }
}
