/*
 * Adds the speed-quiz, desktop, file-transfer, digital-note and lock operations to ActionHandler.
 * Outgoing methods log and then pass an action name and an object[] payload to Talk, always under
 * the "cmd" group. The other methods log and raise ReceiveNotified or ResponseNotified with event
 * args keyed by a numeric action id. The position of each value in an object[] or a
 * TcpDefaultEventArgs is what consumers index by, so reordering arguments moves values to
 * different slots.
 */
using System;
using System.Collections.Generic; 
using System.Linq;
using System.Runtime.CompilerServices;

using IsCommonData.Const;
using IsCommonData.Const.FileManager;
using IsCommonData.Model;
using IsCommonData.Setting;

using DalneVex.TCAT;
using DalneVex.TCAT.Data;

namespace IsCommonTcp.ActionHandlers
{
    public sealed partial class ActionHandler
    {
        #region SpeedQuiz
        /// <summary>
        /// Sends the quiz id with the students array second. When students is omitted, null still
        /// fills that slot.
        /// </summary>
        public void SpeedQuizPreparationV2(int id, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SpeedQuizPreparationV2", "info", "ID[{0}]", id);
            Talk("cmd", "SpeedQuizPreparationV2", this, new object[] { id, students });
        }

        public void SpeedQuizStartV2(int id, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SpeedQuizStartV2", "info", "ID[{0}]", id);
            Talk("cmd", "SpeedQuizStartV2", this, new object[] { id, students });
        }

        /// <summary>
        /// The payload is the finish flag and then students; no quiz id goes with the stop.
        /// </summary>
        public void SpeedQuizStopV2(bool bQuizFinished, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SpeedQuizStopV2", "info", "FINISH[{0}]", bQuizFinished);
            Talk("cmd", "SpeedQuizStopV2", this, new object[] { bQuizFinished, students });
        }

        /// <summary>
        /// Only the id is sent; this request has no students slot.
        /// </summary>
        public void SpeedQuizBuzzV2(int id)
        {
            Log.Info(9, GetType().Name, "SpeedQuizBuzzV2", "info", "ID[{0}]", id);
            Talk("cmd", "SpeedQuizBuzzV2", this, new object[] { id });
        }

        /// <summary>
        /// Sends id, answer-right flag, students, in the order the received counterpart raises id
        /// and flag.
        /// </summary>
        public void SpeedQuizAnswerV2(int id, bool bQuizAnswerRights, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SpeedQuizAnswerV2", "info", "ID[{0}] RIGHT[{1}]", id, bQuizAnswerRights);
            Talk("cmd", "SpeedQuizAnswerV2", this, new object[] { id, bQuizAnswerRights, students });
        }

        /// <summary>
        /// Raises on ReceiveNotified under TeacherActionType.Notify.ShortMessage, with network code
        /// 0, message first and type second.
        /// </summary>
        public void ShortMessageReceived(string message, MessageType type)
        {
            Log.Info(9, GetType().Name, "ShortMessageReceived", "recv", "MSG[{0}] TYPE[{1}]", message, type);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Notify.ShortMessage, 0, message, type));
        }

        public void ExecuteApplicationReceived(string path, string arg, bool execute)
        {
            Log.Info(9, GetType().Name, "ExecuteApplicationReceived", "recv", "PATH[{0}] ARG[{1}] EXECUTE[{2}]", path, arg, execute);
            // Path, argument and execute flag travel in parameter order after a code of 0.
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Notify.ExecuteApplication, 0, path, arg, execute));
        }

        public void SpeedQuizPreparationV2Received(int id)
        {
            Log.Info(9, GetType().Name, "SpeedQuizPreparationV2Received", "recv", "ID[{0}]", id);
            // Receivers with no network code pass 0 as the second constructor argument.
            // SpeedQuizBuzzV2Received, ChangeStudentThumbnailInfoReceived and
            // ChangeBatteryRadioInfoReceived pass on the code they were given instead.
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Operation.SpeedQuizPreparationV2, 0, id));
        }

        /// <summary>
        /// Response side of the preparation request. It goes to ResponseNotified with the network
        /// code and no further payload, under the same id the received preparation uses.
        /// </summary>
        public void SpeedQuizPreparationV2Responsed(byte code)
        {
            Log.Info(9, GetType().Name, "SpeedQuizPreparationV2Responsed", "recv", "NETCODE[{0}]", (int)code);
            ResponseRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Operation.SpeedQuizPreparationV2, code));
        }

        public void SpeedQuizStartV2Received(int id)
        {
            Log.Info(9, GetType().Name, "SpeedQuizStartV2Received", "recv", "ID[{0}]", id);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Operation.SpeedQuizStartV2, 0, id));
        }

        public void SpeedQuizStopV2Received(bool bQuizFinished)
        {
            Log.Info(9, GetType().Name, "SpeedQuizStopV2Received", "recv", "FINISH[{0}]", bQuizFinished);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Operation.SpeedQuizStopV2, 0, bQuizFinished));
        }

        public void SpeedQuizBuzzV2Received(byte code, int id)
        {
            Log.Info(9, GetType().Name, "SpeedQuizBuzzV2Received", "recv", "NETCODE[{0}] ID[{1}]", (int)code, id);
            // Unlike the other speed-quiz receivers, this one forwards the network code, placed
            // ahead of the id.
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Operation.SpeedQuizBuzzV2, code, id));
        }

        public void SpeedQuizAnswerV2Received(int id, bool bQuizAnswerRights)
        {
            Log.Info(9, GetType().Name, "SpeedQuizAnswerV2Received", "recv", "ID[{0}] RIGHT[{1}]", id, bQuizAnswerRights);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Operation.SpeedQuizAnswerV2, 0, id, bQuizAnswerRights));
        }

        public void StartDesktopReceived()
        {
            Log.Info(9, GetType().Name, "StartDesktopReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Notify.StartDesktop, 0));
        }

        public void SendDesktopReceived(int index, byte[] buff)
        {
            Log.Info(9, GetType().Name, "SendDesktopReceived", "recv", "INDEX[{0}]", index);
            // The payload is the index and then the raw buffer, passed on unchanged.
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Notify.SendDesktop, 0, index, buff));
        }

        public void StopDesktopReceived()
        {
            Log.Info(9, GetType().Name, "StopDesktopReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Notify.StopDesktop, 0));
        }

        public void ChangeStudentThumbnailInfoReceived(byte code, int operation, byte[] buff)
        {
            Log.Info(9, GetType().Name, "ChangeStudentThumbnailInfoReceived", "recv", "NETCODE[{0}] OPTYPE[{1}]", (int)code, operation);
            // Code, operation and buffer go in that order under ChangeStudentThumbnailInfo.
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Operation.ChangeStudentThumbnailInfo, code, operation, buff));
        }

        public void DigitalNoteControlReceived(int type)
        {
            Log.Info(9, GetType().Name, "DigitalNoteControlReceived", "recv", "TYPE[{0}]", type);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Operation.DigitalNoteControl, 0, type));
        }
        #endregion

        #region
        /// <summary>
        /// The private Talk overload takes its action from this method's name. This request
        /// therefore goes out as action "FileTransfer" with file, transMode and targets, and
        /// renaming the method renames the action.
        /// </summary>
        public void FileTransfer(TcpTransFile file, TcpTransMode transMode, IEnumerable<TabletUser> targets)
        {
            Log.Info(9, GetType().Name, "FileTransfer", "info", "PATH[{0}] TRANSMODE[{1}]", file.FileName, transMode);
            Talk(new object[] { file, transMode, targets });
        }

        /// <summary>
        /// The log joins the virtual paths with ", ", so an empty sequence logs FILES[]; the
        /// sequence itself is forwarded with targets.
        /// </summary>
        public void RunManagedFiles(IEnumerable<string> virtualPaths, IEnumerable<TabletUser> targets)
        {
            Log.Info(9, GetType().Name, "RunManagedFiles", "info", "FILES[{0}]", string.Join(", ", virtualPaths));
            Talk(new object[] { virtualPaths, targets });
        }

        public void DigitalNoteTransfer(TcpTransFile file, IEnumerable<TabletUser> targets)
        {
            Log.Info(9, GetType().Name, "DigitalNoteTransfer", "info", "PATH[{0}]", file.FileName);
            Talk(new object[] { file, targets });
        }

        /// <summary>
        /// enableSavedNotePageOnly defaults to false and travels after targets, the same order
        /// DigitalNoteSave uses.
        /// </summary>
        public void DigitalNoteRecovery(IEnumerable<TabletUser> targets, bool enableSavedNotePageOnly = false)
        {
            Log.Info(9, GetType().Name, "DigitalNoteRecovery", "info", "NOTEPAGEONLY[{0}]", enableSavedNotePageOnly);
            Talk(new object[] { targets, enableSavedNotePageOnly });
        }

        /// <summary>
        /// The file histories come first and the targets second; the log carries no detail.
        /// </summary>
        public void DistributionFileRecovery(IEnumerable<DistributionFileHistory> files, IEnumerable<TabletUser> targets)
        {
            Log.Info(9, GetType().Name, "DistributionFileRecovery", "info", string.Empty);
            Talk(new object[] { files, targets });
        }

        public void DigitalNoteSave(IEnumerable<TabletUser> targets, bool enableSavedNotePageOnly = false)
        {
            Log.Info(9, GetType().Name, "DigitalNoteSave", "info", "NOTEPAGEONLY[{0}]", enableSavedNotePageOnly);
            Talk(new object[] { targets, enableSavedNotePageOnly });
        }

        /// <summary>
        /// [CallerMemberName] makes each public caller's own name the action; for example,
        /// DigitalNoteSave sends "DigitalNoteSave". The five-argument Talk sees this method as its
        /// caller, so the caller recorded is "ActionHandler.Talk" rather than the public method's
        /// name. ToArray turns the sequence into the object[] that Talk takes.
        /// </summary>
        private void Talk(IEnumerable<object> arguments, [CallerMemberName] string action = "")
        {
            Talk("cmd", action, this, arguments.ToArray());
        }
        #endregion

        #region Notify
        public void FileTransferReceived(TcpTransFile file, TcpTransMode transMode)
        {
            Log.Info(9, GetType().Name, "FileTransferReceived", "recv", "PATH[{0}] TRANSMODE[{1}]", file.FileName, transMode);
            // FileTransferReceived and FileTransferRecoveryReceived raise identical
            // TcpTransFileEventArgs, so a subscriber cannot tell them apart from the args alone.
            ReceiveRaiseEvent(new EventArgs.TcpTransFileEventArgs(file, transMode));
        }

        public void FileTransferCompleted(TcpTransMode transMode, bool bCompleted)
        {
            Log.Info(9, GetType().Name, "FileTransferCompleted", "resp", "TRANSMODE[{0}] COMPLETED[{1}]", transMode, bCompleted);
            // Goes to ResponseNotified with target File. FileTransferRecoveryCompleted raises
            // exactly the same args, and DigitalNoteTransferCompleted differs only in using target
            // DigitalNote.
            ResponseRaiseEvent(new EventArgs.TcpTransFileResponseEventArgs(TcpTransTarget.File, transMode, bCompleted));
        }

        public void FileTransferRecoveryReceived(TcpTransFile file, TcpTransMode transMode)
        {
            Log.Info(9, GetType().Name, "FileTransferRecoveryReceived", "recv", "PATH[{0}] TRANSMODE[{1}]", file.FileName, transMode);
            ReceiveRaiseEvent(new EventArgs.TcpTransFileEventArgs(file, transMode));
        }

        public void FileTransferRecoveryCompleted(TcpTransMode transMode, bool bCompleted)
        {
            Log.Info(9, GetType().Name, "FileTransferRecoveryCompleted", "resp", "TRANSMODE[{0}] COMPLETED[{1}]", transMode, bCompleted);
            ResponseRaiseEvent(new EventArgs.TcpTransFileResponseEventArgs(TcpTransTarget.File, transMode, bCompleted));
        }

        public void RunManagedFilesReceived(IEnumerable<string> virtualPaths)
        {
            Log.Info(9, GetType().Name, "RunManagedFiles", "recv", "FILES[{0}]", string.Join(", ", virtualPaths));
            // The log entry is named RunManagedFiles with the recv tag; the event carries the
            // paths as given.
            ReceiveRaiseEvent(new EventArgs.TcpRunManageFileEventArgs(virtualPaths));
        }

        public void DigitalNoteTransferReceived(TcpTransFile file)
        {
            Log.Info(9, GetType().Name, "DigitalNoteTransferReceived", "recv", "PATH[{0}]", file.FileName);
            // The file is wrapped in its own event args type rather than TcpDefaultEventArgs, so
            // no action id or code goes with it.
            ReceiveRaiseEvent(new EventArgs.TcpDigitalNoteTransEventArgs(file));
        }

        public void DigitalNoteTransferCompleted(TcpTransMode transMode, bool bCompleted)
        {
            Log.Info(9, GetType().Name, "DigitalNoteTransferCompleted", "resp", "TRANSMODE[{0}] COMPLETED[{1}]", transMode, bCompleted);
            ResponseRaiseEvent(new EventArgs.TcpTransFileResponseEventArgs(TcpTransTarget.DigitalNote, transMode, bCompleted));
        }

        public void DigitalNoteRecoveryReceived(bool enableSavedNotePageOnly)
        {
            Log.Info(9, GetType().Name, "DigitalNoteRecoveryReceived", "recv", "NOTEPAGEONLY[{0}]", enableSavedNotePageOnly);
            this.ReceiveRaiseEvent(new EventArgs.TcpDigitalNoteRecoveryEventArgs(enableSavedNotePageOnly));
        }

        public void DistributionFileRecoveryReceived(IEnumerable<DistributionFileHistory> files)
        {
            Log.Info(9, GetType().Name, "DistributionFileRecoveryReceived", "recv", string.Empty);
            this.ReceiveRaiseEvent(new EventArgs.TcpDistributionFileRecoveryEventArgs(files));
        }

        public void DigitalNoteSaveReceived(bool enableSavedNotePageOnly)
        {
            Log.Info(9, GetType().Name, "DigitalNoteSaveReceived", "recv", "NOTEPAGEONLY[{0}]", enableSavedNotePageOnly);
            // Carries only the note-page flag, as DigitalNoteRecoveryReceived does, but in a
            // different args type.
            this.ReceiveRaiseEvent(new EventArgs.TcpDisitalNoteSaveEventArgs(enableSavedNotePageOnly));
        }
        #endregion

        #region
        /// <summary>
        /// Sends battery and then radio. The received counterpart raises the same two values behind
        /// a network code.
        /// </summary>
        public void ChangeBatteryRadioInfo(int battery, int radio)
        {
            Log.Info(9, GetType().Name, "ChangeBatteryRadioInfo", "info", "BATTERY[{0}] RADIO[{1}]", battery, radio);
            Talk("cmd", "ChangeBatteryRadioInfo", this, new object[] { battery, radio });
        }

        public void ChangeBatteryRadioInfoReceived(byte code, int battery, int radio)
        {
            Log.Info(9, GetType().Name, "ChangeBatteryRadioInfoReceived", "recv", "NETCODE[{0}] BATTERY[{1}] RADIO[{2}]", (int)code, battery, radio);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)TeacherActionType.Operation.ChangeBatteryRadioInfo, code, battery, radio));
        }

        /// <summary>
        /// Lock and UnLock share the action "Lock" and differ only in the leading flag. Lock sends
        /// true with the message, and UnLock sends false with string.Empty, so the payload is
        /// always flag, message, students.
        /// </summary>
        public void Lock(string message = "", TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "Lock", "info", "MSG[{0}]", message);
            Talk("cmd", "Lock", this, new object[] { true, message, students });
        }

        public void UnLock(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "UnLock", "info", string.Empty);
            Talk("cmd", "Lock", this, new object[] { false, string.Empty, students });
        }

        /// <summary>
        /// WebLock and UnWebLock share one action, as do PrinterLock and UnPrinterLock, on the same
        /// flag pattern. These have no message slot: the payload is just the flag and then
        /// students.
        /// </summary>
        public void WebLock(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "WebLock", "info", string.Empty);
            Talk("cmd", "WebLock", this, new object[] { true, students });
        }

        public void UnWebLock(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "UnWebLock", "info", string.Empty);
            Talk("cmd", "WebLock", this, new object[] { false, students });
        }

        public void PrinterLock(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "PrinterLock", "info", string.Empty);
            Talk("cmd", "PrinterLock", this, new object[] { true, students });
        }

        public void UnPrinterLock(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "UnPrinterLock", "info", string.Empty);
            Talk("cmd", "PrinterLock", this, new object[] { false, students });
        }

        /// <summary>
        /// Uses the ClassworkActionType.Notify.StudentState id but raises on ResponseNotified, with
        /// the code and the state as payload.
        /// </summary>
        public void ChangeStudentStateResponsed(byte code, StudentStateType type)
        {
            Log.Info(9, GetType().Name, "ChangeStudentStateResponsed", "resp", "NETCODE[{0}] STATE[{1}]", (int)code, type);
            ResponseRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)ClassworkActionType.Notify.StudentState, code, type));
        }

        /// <summary>
        /// operation is logged and forwarded as is, followed by students.
        /// </summary>
        public void DoPowerControl(int operation, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "DoPowerControl", "info", "OPTYPE[{0}]", operation);
            Talk("cmd", "DoPowerControl", this, new object[] { operation, students });
        }

        /// <summary>
        /// Nothing is sent here; this raises ReceiveNotified with the state and message wrapped in
        /// TcpChangeStudentStateEventArgs.
        /// </summary>
        public void ChangeStudentState(StudentStateType state, string message)
        {
            Log.Info(9, GetType().Name, "ChangeStudentState", "recv", "STATE[{0}] MSG[{1}]", state, message);
            ReceiveRaiseEvent(new EventArgs.TcpChangeStudentStateEventArgs(state, message));
        }
        #endregion
    }
}
