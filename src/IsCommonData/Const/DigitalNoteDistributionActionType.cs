/*
 * Maps the digital note's events onto the TCPCMD codes. Presentation, shared view and group work
 * each run as prestart, start, data and stop. Comparison has only a start and a stop, and the last
 * three members are single sends.
 */
using IsCommonTcp.Const;

namespace IsCommonData.Const
{
    /// <summary>
    /// Event codes of the digital note (whiteboard).
    /// </summary>
    public static class DigitalNoteDistributionActionType
    {
        public enum Notify : uint
        {
            /// <summary>
            /// Presentation's four steps; shared view and group work follow the same pattern.
            /// </summary>
            PreStartPresentation = TCPCMD.CMD_PRESTART_PRESENTATION,
            StartPresentation = TCPCMD.CMD_START_PRESENTATION,
            SendPresentation = TCPCMD.CMD_DATA_PRESENTATION,
            StopPresentation = TCPCMD.CMD_STOP_PRESENTATION,
            PreStartShared = TCPCMD.CMD_PRESTART_SHARED,
            StartShared = TCPCMD.CMD_START_SHARED,
            SendShared = TCPCMD.CMD_DATA_SHARED,
            StopShared = TCPCMD.CMD_STOP_SHARED,
            /// <summary>
            /// Comparison has no prestart and no data code.
            /// </summary>
            StartComparison = TCPCMD.CMD_START_COMPARISON,
            StopComparison = TCPCMD.CMD_STOP_COMPARISON,
            PreStartGroupwork = TCPCMD.CMD_PRESTART_GROUPWORK,
            StartGroupwork = TCPCMD.CMD_START_GROUPWORK,
            SendGroupWork = TCPCMD.CMD_DATA_GROUPWORK,
            StopGroupwork = TCPCMD.CMD_STOP_GROUPWORK,
            /// <summary>
            /// Single sends with no start or stop pair.
            /// </summary>
            SendImage = TCPCMD.CMD_SENDIMAGE,
            SendTemplatePage = TCPCMD.CMD_SEND_TEMPLATEPAGE,
            SendWholeUndefObject = TCPCMD.CMD_SEND_UNDEF_OBJECT_INFO,
        }
    }
}
