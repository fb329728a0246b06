/*
 * Holds ActionHandler's classroom commands and its login and course lifecycle. Command methods log
 * and then hand a fixed action name and object[] payload to Talk. Lifecycle callbacks take
 * (sender, EventArgs) from the network side, sometimes push a "net" action such as StartPool or a
 * graceful shutdown, and then raise TcpAttendanceChangedEventArgs or TcpCourseChangedEventArgs on
 * ResponseNotified. The receivers at the end turn incoming digital-note actions into
 * TcpDefaultEventArgs on ReceiveNotified, keyed by DigitalNoteDistributionActionType.Notify ids.
 * On each success path shown, StartPool is pushed before the response is raised.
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
using DalneVex.TCAT.Data.JsonData;

namespace IsCommonTcp.ActionHandlers
{
    public sealed partial class ActionHandler
    {
        #region Command
        /// <summary>
        /// This overload fixes the type at MessageType.Normal. Both overloads send action
        /// "SendShortMessage" rather than "SendMessage", with message, type and students in that
        /// order.
        /// </summary>
        public void SendMessage(string message, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SendMessage", "info", "MSG[{0}]", message);
            Talk("cmd", "SendShortMessage", this, new object[] { message, MessageType.Normal, students });
        }

        public void SendMessage(string message, MessageType type, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SendMessage", "info", "MSG[{0}] TYPE[{1}]", message, type);
            Talk("cmd", "SendShortMessage", this, new object[] { message, type, students });
        }

        /// <summary>
        /// Only info.Path is logged, so info must be non-null; the whole ApplicationSetting object
        /// is sent.
        /// </summary>
        public void ExecuteApplication(ApplicationSetting info, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "ExecuteApplication", "info", "PATH[{0}]", info.Path);
            Talk("cmd", "ExecuteApplication", this, new object[] { info, students });
        }

        /// <summary>
        /// Start and stop carry only the students array, which may be null.
        /// </summary>
        public void StartDesktop(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "StartDesktop", "info", string.Empty);
            Talk("cmd", "StartDesktop", this, new object[] { students });
        }

        /// <summary>
        /// source goes out as a plain object with no conversion here, between index and students.
        /// </summary>
        public void SendDesktop(int index, object source, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SendDesktop", "info", "INDEX[{0}]", index);
            Talk("cmd", "SendDesktop", this, new object[] { index, source, students });
        }

        public void StopDesktop(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "StopDesktop", "info", string.Empty);
            Talk("cmd", "StopDesktop", this, new object[] { students });
        }

        /// <summary>
        /// This request has no students slot: the payload is operation and then source.
        /// </summary>
        public void ChangeStudentThumbnailInfo(int operation, object source)
        {
            Log.Info(9, GetType().Name, "ChangeStudentThumbnailInfo", "info", "OPTYPE[{0}]", operation);
            Talk("cmd", "ChangeStudentThumbnailInfo", this, new object[] { operation, source });
        }

        /// <summary>
        /// type is forwarded as an int, the same value DigitalNoteControlReceived raises on the
        /// other side.
        /// </summary>
        public void DigitalNoteControl(int type, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "DigitalNoteControl", "info", "TYPE[{0}]", type);
            Talk("cmd", "DigitalNoteControl", this, new object[] { type, students });
        }

        /// <summary>
        /// The log reads user.User details only when both user and user.User are non-null. user is
        /// sent either way, so a null user still goes out as the first payload element.
        /// </summary>
        public void PreStartPresentation(TabletUser user, TabletUser[] students = null)
        {
            if (user != null && user.User != null)
            {
                Log.Info(9, GetType().Name, "PreStartPresentation", "info", "SYSUSERID[{0}] USERNAME[{1}]", user.User.SysUserId, user.User.FullName);
            }
            else
            {
                Log.Info(9, GetType().Name, "PreStartPresentation", "info", string.Empty);
            }
            Talk("cmd", "PreStartPresentation", this, new object[] { user, students });
        }

        /// <summary>
        /// Like the other stages of the presentation sequence below, this logs without detail and
        /// sends its payload untouched.
        /// </summary>
        public void StartPresentation(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "StartPresentation", "info", string.Empty);
            Talk("cmd", "StartPresentation", this, new object[] { students });
        }

        /// <summary>
        /// infos is sent as an object; the received side raises it typed as
        /// DigitalNoteActionInfoList.
        /// </summary>
        public void SendPresentation(object infos, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SendPresentation", "info", string.Empty);
            Talk("cmd", "SendPresentation", this, new object[] { infos, students });
        }

        public void StopPresentation(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "StopPresentation", "info", string.Empty);
            Talk("cmd", "StopPresentation", this, new object[] { students });
        }

        /// <summary>
        /// Whether students is null decides the action. With an array, it sends PreStartShared with
        /// index and students; with null, it sends ChangeSelectedPage with only the index. For
        /// example, PreStartShared(2) sends ChangeSelectedPage with { 2 }.
        /// </summary>
        public void PreStartShared(int index, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "PreStartShared", "info", "INDEX[{0}]", index);
            if (students != null)
            {
                Talk("cmd", "PreStartShared", this, new object[] { index, students });
            }
            else
            {
                Talk("cmd", "ChangeSelectedPage", this, new object[] { index });
            }
        }

        public void StartShared(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "StartShared", "info", string.Empty);
            Talk("cmd", "StartShared", this, new object[] { students });
        }

        public void SendShared(object infos, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SendShared", "info", string.Empty);
            Talk("cmd", "SendShared", this, new object[] { infos, students });
        }

        public void StopShared(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "StopShared", "info", string.Empty);
            Talk("cmd", "StopShared", this, new object[] { students });
        }

        /// <summary>
        /// bReception defaults to false. The payload is mode, reception and then students, the same
        /// order StopComparison uses.
        /// </summary>
        public void StartComparison(bool bDigitalNotePage, bool bReception = false, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "StartComparison", "info", "MODE[{0}] RECEPTION[{1}]", bDigitalNotePage, bReception);
            Talk("cmd", "StartComparison", this, new object[] { bDigitalNotePage, bReception, students });
        }

        public void StopComparison(bool bDigitalNotePage, bool bReception = false, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "StopComparison", "info", "MODE[{0}] RECEPTION[{1}]", bDigitalNotePage, bReception);
            Talk("cmd", "StopComparison", this, new object[] { bDigitalNotePage, bReception, students });
        }

        /// <summary>
        /// info is sent as an object; the receiver raises it typed as DigitalNoteGroupWorkInfo.
        /// </summary>
        public void PreStartGroupwork(object info, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "PreStartGroupwork", "info", string.Empty);
            Talk("cmd", "PreStartGroupwork", this, new object[] { info, students });
        }

        public void StartGroupwork(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "StartGroupwork", "info", string.Empty);
            Talk("cmd", "StartGroupwork", this, new object[] { students });
        }

        /// <summary>
        /// Index, infos and then students. The received counterpart raises only a network code and
        /// the infos.
        /// </summary>
        public void SendGroupwork(int index, object infos, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SendGroupwork", "info", "INDEX[{0}]", index);
            Talk("cmd", "SendGroupwork", this, new object[] { index, infos, students });
        }

        public void StopGroupwork(TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "StopGroupwork", "info", string.Empty);
            Talk("cmd", "StopGroupwork", this, new object[] { students });
        }

        /// <summary>
        /// Seven values go out with students last. block is logged as LOCK and sent sixth, while
        /// the received counterpart places it last in its event args.
        /// </summary>
        public void SendImage(int target, int operation, int index, string guid, object source, bool block, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SendImage", "info", "TARGET[{0}] OPTYPE[{1}] INDEX[{2}] GUID[{3}] LOCK[{4}]", target, operation, index, guid, block);
            Talk("cmd", "SendImage", this, new object[] { target, operation, index, guid, source, block, students });
        }

        /// <summary>
        /// Template pages follow the same pattern as SendShared: infos then students.
        /// </summary>
        public void SendTemplatePage(object infos, TabletUser[] students = null)
        {
            Log.Info(9, GetType().Name, "SendTemplatePage", "info", string.Empty);
            Talk("cmd", "SendTemplatePage", this, new object[] { infos, students });
        }

        /// <summary>
        /// Goes out as action "StudentLoginEx" with the numeric id, the user id string and
        /// takeOver, which defaults to false.
        /// </summary>
        public void StudentLogin(long sysUserId, string userId, bool takeOver = false)
        {
            Log.Info(9, GetType().Name, "StudentLogin", "info", "SYSUSERID[{0}] USERID[{1}] TAKEOVER[{2}]", sysUserId, userId, takeOver);
            Talk("cmd", "StudentLoginEx", this, new object[] { sysUserId, userId, takeOver });
        }

        /// <summary>
        /// The log dereferences user.User, so neither user nor user.User may be null. The action is
        /// "StudentManualLoginEx", with the whole AuthorizedUser and the takeOver flag.
        /// </summary>
        public void StudentManualLogin(AuthorizedUser user, bool takeOver = false)
        {
            Log.Info(9, GetType().Name, "StudentManualLogin", "info", "SYSUSERID[{0}] USERID[{1}] USERNAME[{2}] STUDENTNUMBER[{3}] TAKEOVER[{4}]", user.SysUserId, user.UserId, user.User.FirstName, user.User.StudentNumber, takeOver);
            Talk("cmd", "StudentManualLoginEx", this, new object[] { user, takeOver });
        }

        /// <summary>
        /// Only the numeric id is sent, without the user id string that StudentLogin also carries.
        /// </summary>
        public void StudentLogout(long sysUserId)
        {
            Log.Info(9, GetType().Name, "StudentLogout", "info", "SYSUSERID[{0}]", sysUserId);
            Talk("cmd", "StudentLogout", this, new object[] { sysUserId });
        }

        /// <summary>
        /// Raises on ResponseNotified under InternalLoginCompleted with code 0, followed by the
        /// numeric and string user ids.
        /// </summary>
        public void InternalStudentLoginCompletedResponsed(long sysUserId, string userId)
        {
            Log.Info(9, GetType().Name, "InternalStudentLoginCompletedResponsed", "recv", "SYSUSERID[{0}] USERID[{1}]", sysUserId, userId);
            ResponseRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)ClassworkActionType.Operation.InternalLoginCompleted, 0, sysUserId, userId));
        }

        /// <summary>
        /// On error, the message is read as a numeric code and mapped to a response: NoneCourse
        /// gives LoginNoneCourse, NoStudent gives LoginNoStudent, and any other number gives
        /// LoginFailure. The error path returns before StartPool. On success, StartPool is pushed
        /// on the "net" group first and LoginCompleted is raised after it.
        /// </summary>
        public void LoginCompleted(object sender, LoginEventArgs e)
        {
            if (e.HasError)
            {
                // ErrorMessage holds the numeric error code here, read with int.Parse.
                var errorCode = int.Parse(e.ErrorMessage);
                if (errorCode == (int)ClassworkErrorCode.NoneCourse)
                {
                    Log.Warning(7, GetType().Name, "LoginCompleted", "resp", "ERRORCODE[None]");
                    ResponseRaiseEvent(new EventArgs.TcpAttendanceChangedEventArgs((uint)ClassworkActionType.Operation.LoginNoneCourse));
                }
                else if (errorCode == (int)ClassworkErrorCode.NoStudent)
                {
                    Log.Warning(7, GetType().Name, "LoginCompleted", "resp", "ERRORCODE[NoStudent]");
                    ResponseRaiseEvent(new EventArgs.TcpAttendanceChangedEventArgs((uint)ClassworkActionType.Operation.LoginNoStudent));
                }
                else
                {
                    Log.Warning(7, GetType().Name, "LoginCompleted", "resp", "ERRORCODE[{0}]", errorCode);
                    ResponseRaiseEvent(new EventArgs.TcpAttendanceChangedEventArgs((uint)ClassworkActionType.Operation.LoginFailure));
                }
                return;
            }

            Log.Info(9, GetType().Name, "LoginCompleted", "resp", string.Empty);
            Talk("net", "StartPool", this);
            ResponseRaiseEvent(new EventArgs.TcpAttendanceChangedEventArgs((uint)ClassworkActionType.Operation.LoginCompleted));
        }

        /// <summary>
        /// Only forwards StudentGracefulShutdown on the "net" group; no event is raised.
        /// </summary>
        public void CourseClosed(object sender, System.EventArgs e)
        {
            Log.Info(9, GetType().Name, "CourseClosed", "recv", string.Empty);
            Talk("net", "StudentGracefulShutdown", this);
        }
        #endregion

        #region Action Callback
        /// <summary>
        /// The log reads GradeId, ClassId and SubjectId, so course must be non-null; course and
        /// students are sent as given.
        /// </summary>
        public void StartClasswork(CourseInfo course, TabletUser[] students)
        {
            Log.Info(9, GetType().Name, "StartClasswork", "info", "GRADE[{0}] CLASS[{1}] SUBJECT[{2}]", course.GradeId, course.ClassId, course.SubjectId);
            Talk("cmd", "StartClasswork", this, new object[] { course, students });
        }

        /// <summary>
        /// No payload is passed, so data stays null.
        /// </summary>
        public void CloseClasswork()
        {
            Log.Info(9, GetType().Name, "CloseClasswork", "info", string.Empty);
            Talk("cmd", "CloseClasswork", this);
        }

        /// <summary>
        /// Follows the same order as a successful login: StartPool first, then StartCourse with
        /// ClassworkErrorCode.None.
        /// </summary>
        public void StartCourseSuccess(object sender, System.EventArgs e)
        {
            Log.Info(9, GetType().Name, "StartCourseSuccess", "resp", string.Empty);
            Talk("net", "StartPool", this);
            ResponseRaiseEvent(new EventArgs.TcpCourseChangedEventArgs((uint)ClassworkActionType.Operation.StartCourse, ClassworkErrorCode.None));
        }

        /// <summary>
        /// Differs from StartCourseSuccess in two ways. It first sends StudentStatus on "cmd", then
        /// StartPool, and it raises AlreadyStartedCourse instead of StartCourse.
        /// </summary>
        public void StartCourseAlreadyStarted(object sender, System.EventArgs e)
        {
            Log.Info(9, GetType().Name, "StartCourseAlreadyStarted", "resp", string.Empty);
            Talk("cmd", "StudentStatus", this);
            Talk("net", "StartPool", this);
            ResponseRaiseEvent(new EventArgs.TcpCourseChangedEventArgs((uint)ClassworkActionType.Operation.AlreadyStartedCourse, ClassworkErrorCode.None));
        }

        /// <summary>
        /// Any args other than DefaultEventArgs are dropped without an event. The Tag is cast to
        /// ClassworkErrorCode and raised under the same StartCourse id that StartCourseSuccess
        /// uses, so subscribers tell the two apart by code: None on success, the tagged code here.
        /// </summary>
        public void StartCourseFailure(object sender, System.EventArgs e)
        {
            var args = e as DefaultEventArgs;
            if (args == null)
            {
                return;
            }

            var errType = (ClassworkErrorCode)args.Tag;

            Log.Error(1, GetType().Name, "StartCourseFailure", "resp", "ERRORCODE[{0}]", (int)errType);
            ResponseRaiseEvent(new EventArgs.TcpCourseChangedEventArgs((uint)ClassworkActionType.Operation.StartCourse, errType));
        }

        /// <summary>
        /// Pushes ControllerGracefulShutdown before raising CloseCourse with
        /// ClassworkErrorCode.None.
        /// </summary>
        public void CloseCourseSuccess(object sender, System.EventArgs e)
        {
            Log.Info(9, GetType().Name, "CloseCourseSuccess", "resp", string.Empty);
            Talk("net", "ControllerGracefulShutdown", this);
            ResponseRaiseEvent(new EventArgs.TcpCourseChangedEventArgs((uint)ClassworkActionType.Operation.CloseCourse, ClassworkErrorCode.None));
        }

        /// <summary>
        /// Works like StartCourseFailure but under the CloseCourse id, which CloseCourseSuccess
        /// also uses with None.
        /// </summary>
        public void CloseCourseFailure(object sender, System.EventArgs e)
        {
            var args = e as DefaultEventArgs;
            if (args == null)
            {
                return;
            }

            var errType = (ClassworkErrorCode)args.Tag;

            Log.Error(1, GetType().Name, "CloseCourseFailure", "resp", "ERRORCODE[{0}]", (int)errType);
            ResponseRaiseEvent(new EventArgs.TcpCourseChangedEventArgs((uint)ClassworkActionType.Operation.CloseCourse, errType));
        }

        /// <summary>
        /// e.Tag must be an object[] whose second element is a JStudentNetList. Any other tag, or
        /// an empty list, raises nothing. For example, with three students the whole
        /// JStudentNetList is raised under StudentStatus with code 0.
        /// </summary>
        public void StudentStatusCompleted(object sender, DefaultEventArgs e)
        {
            Log.Info(9, GetType().Name, "StudentStatusCompleted", "resp", string.Empty);
            var tag = e.Tag as object[];
            if (tag == null)
            {
                return;
            }

            var jstudents = tag[1] as JStudentNetList;
            if (jstudents != null && 0 < jstudents.List.Count)
            {
                ResponseRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)ClassworkActionType.Operation.StudentStatus, 0, jstudents));
            }
        }

        /// <summary>
        /// IsManualLogin is true only when LoginMode is LoginType.Manual. Enter events also copy
        /// the user id, name and student number, which the exit and disconnect handlers do not set.
        /// </summary>
        public void NotifyEnterStudentEvent(object sender, LoginEventArgs e)
        {
            Log.Info(9, GetType().Name, "NotifyEnterStudentEvent", "recv", "NETCODE[{0}] SYSUSERID[{1}] IPADDR[{2}]", e.NetworkCode, e.Id, e.IPAddress);
            ReceiveRaiseEvent(new EventArgs.TcpAttendanceChangedEventArgs((uint)ClassworkActionType.Notify.EnterStudent)
            {
                NetworkCode = e.NetworkCode,
                SysUserId = e.Id,
                IPAddress = e.IPAddress,
                IsManualLogin = e.LoginMode == LoginType.Manual,
                UserId = e.UserId,
                UserName = e.StudentName,
                StudentNumber = e.StudentNumber,
            });
        }

        /// <summary>
        /// Exit events carry only the network code, the numeric id and the address.
        /// </summary>
        public void NotifyExitStudentEvent(object sender, LoginEventArgs e)
        {
            Log.Info(9, GetType().Name, "NotifyExitStudentEvent", "recv", "NETCODE[{0}] SYSUSERID[{1}] IPADDR[{2}]", e.NetworkCode, e.Id, e.IPAddress);
            ReceiveRaiseEvent(new EventArgs.TcpAttendanceChangedEventArgs((uint)ClassworkActionType.Notify.ExitStudent)
            {
                NetworkCode = e.NetworkCode,
                SysUserId = e.Id,
                IPAddress = e.IPAddress,
            });
        }

        /// <summary>
        /// Logged at error level, unlike the enter and exit notices. It raises the same three
        /// fields as an exit, under DiconnectedStudent.
        /// </summary>
        public void NotifyStudentDiconnectWait(object sender, LoginEventArgs e)
        {
            Log.Error(1, GetType().Name, "NotifyStudentDiconnectWait", "recv", "NETCODE[{0}] SYSUSERID[{1}] IPADDR[{2}]", e.NetworkCode, e.Id, e.IPAddress);
            ReceiveRaiseEvent(new EventArgs.TcpAttendanceChangedEventArgs((uint)ClassworkActionType.Notify.DiconnectedStudent)
            {
                NetworkCode = e.NetworkCode,
                SysUserId = e.Id,
                IPAddress = e.IPAddress,
            });
        }

        /// <summary>
        /// The log reads user.User, GroupId and IsGroupLeader, so user and user.User must be
        /// non-null; user and students are sent together.
        /// </summary>
        public void SendGroupInfo(TabletUser user, TabletUser[] students)
        {
            Log.Info(9, GetType().Name, "SendGroupInfo", "info", "SYSUSERID[{0}] USERID[{1}] GROUPID[{2}] LEADER[{3}]", user.User.SysUserId, user.User.UserId, user.GroupId, user.IsGroupLeader);
            Talk("cmd", "SendGroupInfo", this, new object[] { user, students });
        }

        /// <summary>
        /// Uses the same user-and-students payload as SendGroupInfo; only the action name and the
        /// logged fields differ.
        /// </summary>
        public void SendStudentInfo(TabletUser user, TabletUser[] students)
        {
            Log.Info(9, GetType().Name, "SendStudentInfo", "info", "SYSUSERID[{0}] USERID[{1}] NAME[{2}]", user.User.SysUserId, user.User.UserId, user.User.FullName);
            Talk("cmd", "SendStudentInfo", this, new object[] { user, students });
        }

        /// <summary>
        /// The log reads the three course ids, so course must be non-null.
        /// </summary>
        public void SendCourseInfo(CourseInfo course, TabletUser[] students)
        {
            Log.Info(9, GetType().Name, "SendCourseInfo", "info", "GRADE[{0}] CLASS[{1}] SUBJECT[{2}]", course.GradeId, course.ClassId, course.SubjectId);
            Talk("cmd", "SendCourseInfo", this, new object[] { course, students });
        }

        /// <summary>
        /// This action is sent with no payload.
        /// </summary>
        public void StartupConnectionManager()
        {
            Log.Info(9, GetType().Name, "StartupConnectionManager", "info", string.Empty);
            Talk("cmd", "StartupConnectionManager", this);
        }
        #endregion

        #region Response Notified
        /// <summary>
        /// Setup values are raised under SetupActionType.Net ids with code 0, in the order given:
        /// group id first, then the leader flag.
        /// </summary>
        public void SendGroupInfoReceived(int id, bool bLeader)
        {
            Log.Info(9, GetType().Name, "SendGroupInfoReceived", "recv", "GROUPID[{0}] LEADER[{1}]", id, bLeader);
            this.ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)SetupActionType.Net.SendGroupInfo, 0, id, bLeader));
        }

        /// <summary>
        /// The three strings travel in parameter order: first name, last name, number.
        /// </summary>
        public void SendStudentInfoReceived(string firstname, string lastname, string number)
        {
            Log.Info(9, GetType().Name, "SendStudentInfoReceived", "recv", "FIRSTNAME[{0}] LASTNAME[{1}] NUMBER[{2}]", firstname, lastname, number);
            this.ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)SetupActionType.Net.SendStudentInfo, 0, firstname, lastname, number));
        }

        /// <summary>
        /// Uses the TcpCourseChangedEventArgs constructor that takes a course instead of an error
        /// code.
        /// </summary>
        public void SendCourseInfoReceived(CourseInfo course)
        {
            Log.Info(9, GetType().Name, "SendCourseInfoReceived", "recv", "GRADE[{0}] CLASS[{1}] SUBJECT[{2}]", course.GradeId, course.ClassId, course.SubjectId);
            this.ReceiveRaiseEvent(new EventArgs.TcpCourseChangedEventArgs((uint)SetupActionType.Net.SendCourseInfo, course));
        }

        /// <summary>
        /// The four strings go to ResponseNotified in parameter order, and the log entry names the
        /// method StartupConnectionManagerProcReceived.
        /// </summary>
        public void StartupConnectionManagerReceived(string folderSetting, string classSetting, string students, string teachers)
        {
            Log.Info(9, GetType().Name, "StartupConnectionManagerProcReceived", "resp", string.Empty);
            ResponseRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)SetupActionType.Net.StartupConnectionManager, 0, folderSetting, classSetting, students, teachers));
        }
        #endregion

        #region Notify
        /// <summary>
        /// The log reads user.NetCode, so user must be non-null; the whole TabletUser is the
        /// payload.
        /// </summary>
        public void PreStartPresentationReceived(TabletUser user)
        {
            Log.Info(9, GetType().Name, "PreStartPresentationReceived", "recv", "NETCODE[{0}]", user.NetCode);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.PreStartPresentation, 0, user));
        }

        public void StartPresentationReceived()
        {
            Log.Info(9, GetType().Name, "StartPresentationReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.StartPresentation, 0));
        }

        public void SendPresentationReceived(DigitalNoteActionInfoList infos)
        {
            Log.Info(9, GetType().Name, "SendPresentationReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.SendPresentation, 0, infos));
        }

        public void StopPresentationReceived()
        {
            Log.Info(9, GetType().Name, "StopPresentationReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.StopPresentation, 0));
        }

        /// <summary>
        /// Only the page index is raised here.
        /// </summary>
        public void PreStartSharedReceived(int index)
        {
            Log.Info(9, GetType().Name, "PreStartSharedReceived", "recv", "INDEX[{0}]", index);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.PreStartShared, 0, index));
        }

        public void StartSharedReceived()
        {
            Log.Info(9, GetType().Name, "StartSharedReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.StartShared, 0));
        }

        public void SendSharedReceived(DigitalNoteActionInfoList infos)
        {
            Log.Info(9, GetType().Name, "SendSharedReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.SendShared, 0, infos));
        }

        /// <summary>
        /// Logged with the info tag, whereas the other receivers in this region use recv.
        /// </summary>
        public void StopSharedReceived()
        {
            Log.Info(9, GetType().Name, "StopSharedReceived", "info", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.StopShared, 0));
        }

        /// <summary>
        /// The mode and reception flags keep the order the sending side used.
        /// </summary>
        public void StartComparisonReceived(bool bDigitalNotePage, bool bReception)
        {
            Log.Info(9, GetType().Name, "StartComparisonReceived", "recv", "MODE[{0}] RECEPTION[{1}]", bDigitalNotePage, bReception);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.StartComparison, 0, bDigitalNotePage, bReception));
        }

        public void StopComparisonReceived(bool bDigitalNotePage, bool bReception)
        {
            Log.Info(9, GetType().Name, "StopComparisonReceived", "recv", "MODE[{0}] RECEPTION[{1}]", bDigitalNotePage, bReception);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.StopComparison, 0, bDigitalNotePage, bReception));
        }

        public void PreStartGroupworkReceived(DigitalNoteGroupWorkInfo info)
        {
            Log.Info(9, GetType().Name, "PreStartGroupworkReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.PreStartGroupwork, 0, info));
        }

        public void StartGroupworkReceived()
        {
            Log.Info(9, GetType().Name, "StartGroupworkReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.StartGroupwork, 0));
        }

        /// <summary>
        /// Forwards the network code, as SendImageReceived does; the other digital-note receivers
        /// here pass 0.
        /// </summary>
        public void SendGroupworkReceived(byte code, DigitalNoteActionInfoList infos)
        {
            Log.Info(9, GetType().Name, "SendGroupworkReceived", "recv", "NETCODE[{0}]", (int)code);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.SendGroupWork, code, infos));
        }

        public void StopGroupworkReceived()
        {
            Log.Info(9, GetType().Name, "StopGroupworkReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.StopGroupwork, 0));
        }

        /// <summary>
        /// The event payload does not follow the parameter order. It is target, operation, index,
        /// oinfo, buff and then block last, so subscribers find block in the final position.
        /// </summary>
        public void SendImageReceived(byte code, int target, int operation, int index, bool block, DigitalNoteObjectActionInfo oinfo, byte[] buff)
        {
            Log.Info(9, GetType().Name, "SendImageReceived", "recv", "NETCODE[{0}] TARGET[{1}] OPTYPE[{2}] INDEX[{3}] LOCK[{4}]", (int)code, target, operation, index, block);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.SendImage, code, target, operation, index, oinfo, buff, block));
        }

        public void SendTemplatePageReceived(DigitalNoteActionInfoList infos)
        {
            Log.Info(9, GetType().Name, "SendTemplatePageReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.SendTemplatePage, 0, infos));
        }

        /// <summary>
        /// Raised under the SendWholeUndefObject id with only the object info as payload.
        /// </summary>
        public void SendUndefObjectReceived(DigitalNoteObjectActionInfo oinfo)
        {
            Log.Info(9, GetType().Name, "SendUndefObjectReceived", "recv", string.Empty);
            ReceiveRaiseEvent(new EventArgs.TcpDefaultEventArgs((uint)DigitalNoteDistributionActionType.Notify.SendWholeUndefObject, 0, oinfo));
        }
        #endregion
    }
}
