/*
 * Carries course (classwork) information between a monitoring station and network tablets over the
 * command protocol. In Monitoring mode, StartClasswork and CloseClasswork hand course data to the
 * base class's StartCourse and CloseCourse. The SendGroupInfo, SendStudentInfo and SendCourseInfo
 * methods build Notify commands addressed to selected students' tablets. In NetworkTablet mode,
 * the matching *Proc handlers read those bodies back by the same keys and pass the values to
 * "main" through Talk. StartupConnectionManager sends a request to the network server, and
 * StartupConnectionManagerProc unpacks the settings returned in its response. Every public method
 * first checks RunMode, so a call made in the other mode does nothing.
 */
namespace IsCommonTcp.Commands
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using DalneVex.TCAT.Commands;
    using DalneVex.TCAT.Commands.Headers;
    using DalneVex.TCAT.Data;
    using DalneVex.TCAT.Data.JsonData;

    using IsCommonData.Model;
    using IsCommonTcp.EventArgs;

    /// <summary>
    /// Course-side command handler; CourseHandler provides the shared plumbing (RunMode,
    /// GetSerialNo, Debug, CreateHeader1, Send, Talk).
    /// </summary>
    internal class InternalClassworkCommandHandler : CourseHandler
    {
        /// <summary>
        /// Logs construction at Line level with serial 0, because no per-call serial exists yet.
        /// </summary>
        public InternalClassworkCommandHandler(CommandManagerBase manager)
            : base(manager)
        {
            this.Debug(CommandLevel.Line, "CUR_", 0, "BEGIN", "InternalClassworkCommandHandler");
        }

        #region Method
        #region For Monitoring

        /// <summary>
        /// Copies the course fields and the students into a JCourseInfoData and passes it to
        /// StartCourse; it sends nothing directly from here.
        /// </summary>
        public void StartClasswork(CourseInfo course, TabletUser[] students)
        {
            // Outside Monitoring mode the call is silently ignored; no debug lines are written
            // either.
            if (RunType.Monitoring == this.RunMode)
            {
                // The serial from GetSerialNo tags both the BEGIN and END debug lines, so the two
                // can be matched in the log.
                var serial = GetSerialNo("StartClasswork");
                this.Debug(CommandLevel.Method, "CUR_", serial, "BEGIN", "StartClasswork");

                // Json
                var school = new JCourseInfoData();
                school.GradeId = course.GradeId;
                school.ClassId = course.ClassId;
                school.SubjectId = course.SubjectId;
                school.PeriodId = course.PeriodId;
                school.CourseDate = course.CourseDate.ToString();
                // Both lists are filled in the same loop, so index i of StudentList and index i of
                // UserInfoList describe the same student, in the order of the students array.
                IList<long> studentsCodes = new List<long>();
                IList<JUserInfoData> userInfoData = new List<JUserInfoData>();
                // A null students array throws NullReferenceException here. An empty array
                // produces two empty lists, and the course is still started.
                foreach (var s in students)
                {
                    studentsCodes.Add(s.User.SysUserId);
                    userInfoData.Add(new JUserInfoData() { SysUserId = s.User.SysUserId, UserId = s.User.UserId });
                }

                school.StudentList = studentsCodes;

                school.UserInfoList = userInfoData;

                // StartCourse receives the fully built object; both lists must be assigned before
                // this call.
                this.StartCourse(school);

                this.Debug(CommandLevel.Method, "CUR_", serial, "END", "StartClasswork");
            }
        }

        /// <summary>
        /// In Monitoring mode this only writes the BEGIN and END debug lines; no command is sent.
        /// </summary>
        public void EnterClasswork()
        {
            if (RunType.Monitoring == this.RunMode)
            {
                var serial = GetSerialNo("EnterClasswork");
                this.Debug(CommandLevel.Method, "CUR_", serial, "BEGIN", "EnterClasswork");

                this.Debug(CommandLevel.Method, "CUR_", serial, "END", "EnterClasswork");
            }
        }

        /// <summary>
        /// Delegates to the base CloseCourse; unlike StartClasswork, it takes no course or student
        /// arguments.
        /// </summary>
        public void CloseClasswork()
        {
            if (RunType.Monitoring == this.RunMode)
            {
                var serial = GetSerialNo("CloseClasswork");
                this.Debug(CommandLevel.Method, "CUR_", serial, "BEGIN", "CloseClasswork");

                this.CloseCourse();

                this.Debug(CommandLevel.Method, "CUR_", serial, "END", "CloseClasswork");
            }
        }

        /// <summary>
        /// Like EnterClasswork, this only writes BEGIN/END debug lines in Monitoring mode.
        /// </summary>
        public void ExitClasswork()
        {
            if (RunType.Monitoring == this.RunMode)
            {
                var serial = GetSerialNo("ExitClasswork");
                this.Debug(CommandLevel.Method, "CUR_", serial, "BEGIN", "ExitClasswork");

                this.Debug(CommandLevel.Method, "CUR_", serial, "END", "ExitClasswork");
            }
        }

        #endregion For Monitoring
        #region FOR Connection Manager
        /// <summary>
        /// Sends user's group id and leader flag to the tablets of the given students; user is the
        /// subject and students are the recipients.
        /// </summary>
        public void SendGroupInfo(TabletUser user, TabletUser[] students)
        {
            if (RunType.Monitoring == this.RunMode)
            {
                var serial = GetSerialNo("SendGroupInfo");
                this.Debug(CommandLevel.Method, "CUR_", serial, "BEGIN", "SendGroupInfo");

                // The command type is the sender's RunMode byte OR-ed with the Notify flag; the
                // code comes from CommandCode by name, and the target is NetworkTablet.
                var header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)CommandType.Notify), CommandCode.GetValue("SendGroupInfo"), RunType.NetworkTablet, CommandDataType.TextJson, true);
                // Recipients are the attendance network codes of the students array, not user
                // alone.
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                var body = new List<KeyValuePair<string, object>>();
                // The keys "id" and "gl" must match the ones SendGroupInfoProc reads.
                body.Add(Command.KV("id", user.GroupId));
                body.Add(Command.KV("gl", user.IsGroupLeader));
                var c = new Command(this, header, body.ToArray());
                this.Send(c);

                this.Debug(CommandLevel.Method, "CUR_", serial, "END", "SendGroupInfo");
            }
        }

        /// <summary>
        /// Sends user's first name, last name and display attendance number to the tablets of the
        /// given students.
        /// </summary>
        public void SendStudentInfo(TabletUser user, TabletUser[] students)
        {
            if (RunType.Monitoring == this.RunMode)
            {
                var serial = GetSerialNo("SendStudentInfo");
                this.Debug(CommandLevel.Method, "CUR_", serial, "BEGIN", "SendStudentInfo");

                var header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)CommandType.Notify), CommandCode.GetValue("SendStudentInfo"), RunType.NetworkTablet, CommandDataType.TextJson, true);
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                var body = new List<KeyValuePair<string, object>>();
                // SendStudentInfoProc reads "fn", "ln" and "nm" with 'as string', so any value
                // that arrives as a non-string becomes null on the tablet.
                body.Add(Command.KV("fn", user.User.FirstName));
                body.Add(Command.KV("ln", user.User.LastName));
                body.Add(Command.KV("nm", user.User.DisplayAttendanceNumber));
                var c = new Command(this, header, body.ToArray());
                this.Send(c);

                this.Debug(CommandLevel.Method, "CUR_", serial, "END", "SendStudentInfo");
            }
        }

        /// <summary>
        /// Sends only the course identifiers and date to the students' tablets; StudentList and
        /// UserInfoList are left unset.
        /// </summary>
        public void SendCourseInfo(CourseInfo course, TabletUser[] students)
        {
            if (RunType.Monitoring == this.RunMode)
            {
                var serial = GetSerialNo("SendCourseInfo");
                this.Debug(CommandLevel.Method, "CUR_", serial, "BEGIN", "SendCourseInfo");

                var header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)CommandType.Notify), CommandCode.GetValue("SendCourseInfo"), RunType.NetworkTablet, CommandDataType.TextJson, true);
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                var school = new JCourseInfoData();
                school.GradeId = course.GradeId;
                school.ClassId = course.ClassId;
                school.SubjectId = course.SubjectId;
                school.PeriodId = course.PeriodId;
                // The invariant culture here matches the DateTime.Parse with the invariant culture
                // in SendCourseInfoProc, so the date round-trips whatever the machine cultures
                // are.
                school.CourseDate = course.CourseDate.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // The body is the JCourseInfoData object itself, not a key/value list, which is
                // why the receiver deserializes it with GetJsonValue<JCourseInfoData>().
                var c = new Command(this, header, school);
                this.Send(c);

                this.Debug(CommandLevel.Method, "CUR_", serial, "END", "SendCourseInfo");
            }
        }

        #endregion FOR Connection Manager
        #endregion Method
        #region Start Command
        /// <summary>
        /// Runs only in NetworkTablet mode and asks the network server for connection-manager
        /// startup data; it pairs with StartupConnectionManagerProc, which reads only responses.
        /// </summary>
        public void StartupConnectionManager()
        {
            if (RunType.NetworkTablet == this.RunMode)
            {
                var serial = GetSerialNo("StartupConnectionManager");
                this.Debug(CommandLevel.Method, "CUR_", serial, "BEGIN", "StartupConnectionManager");

                // A Request (not Notify) addressed to NetworkServer with data type None, because
                // no payload is sent.
                var header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)CommandType.Request), CommandCode.GetValue("StartupConnectionManager"), RunType.NetworkServer, CommandDataType.None, true);
                var c = new Command(this, header, string.Empty);
                this.Send(c);

                this.Debug(CommandLevel.Method, "CUR_", serial, "END", "StartupConnectionManager");
            }
        }

        #endregion Start Command

        #region Process Command
        #region For NetworkTablet
        /// <summary>
        /// Tablet side of SendGroupInfo: reads "id" and "gl" and forwards them to "main" as
        /// SendGroupInfoReceived.
        /// </summary>
        public void SendGroupInfoProc(object sender, ICommandEventArgs e)
        {
            if (RunType.NetworkTablet == this.RunMode)
            {
                var serial = GetSerialNo("SendGroupInfoProc");
                this.Debug(CommandLevel.Method, "CUR_", serial, "BEGIN", "SendGroupInfoProc");

                // The id is unboxed as long first and then narrowed to int; unboxing a boxed long
                // straight to int would throw InvalidCastException.
                var id = (int)(long)e.GetJsonValue()["id"];
                // A direct cast, so a "gl" value that is not a boxed bool throws
                // InvalidCastException instead of defaulting.
                var gl = (bool)e.GetJsonValue()["gl"];

                // The argument array order (id, then leader flag) is the order the "main" receiver
                // gets them in.
                this.Talk("main", "SendGroupInfoReceived", this, new object[] { id, gl }, "SendGroupInfoProc");

                this.Debug(CommandLevel.Method, "CUR_", serial, "END", "SendGroupInfoProc");
            }
        }

        /// <summary>
        /// Tablet side of SendStudentInfo: forwards first name, last name and number to "main" as
        /// SendStudentInfoReceived.
        /// </summary>
        public void SendStudentInfoProc(object sender, ICommandEventArgs e)
        {
            if (RunType.NetworkTablet == this.RunMode)
            {
                var serial = GetSerialNo("SendStudentInfoProc");
                this.Debug(CommandLevel.Method, "CUR_", serial, "BEGIN", "SendStudentInfoProc");

                var fn = e.GetJsonValue()["fn"] as string;
                var ln = e.GetJsonValue()["ln"] as string;
                var nm = e.GetJsonValue()["nm"] as string;

                this.Talk("main", "SendStudentInfoReceived", this, new object[] { fn, ln, nm }, "SendStudentInfoProc");

                this.Debug(CommandLevel.Method, "CUR_", serial, "END", "SendStudentInfoProc");
            }
        }

        /// <summary>
        /// Tablet side of SendCourseInfo: rebuilds a CourseInfo from the JSON body and forwards it
        /// to "main".
        /// </summary>
        public void SendCourseInfoProc(object sender, ICommandEventArgs e)
        {
            if (RunType.NetworkTablet == this.RunMode)
            {
                var serial = GetSerialNo("SendCourseInfoProc");
                this.Debug(CommandLevel.Method, "CUR_", serial, "BEGIN", "SendCourseInfoProc");

                // If the body does not deserialize to an object, nothing is forwarded; only the
                // debug lines are written.
                var school = e.GetJsonValue<JCourseInfoData>();
                if (school != null)
                {
                    var course = new CourseInfo();
                    course.GradeId = school.GradeId;
                    course.ClassId = school.ClassId;
                    course.SubjectId = school.SubjectId;
                    course.PeriodId = school.PeriodId;
                    // DateTime.Parse throws FormatException when CourseDate is not a parseable
                    // date, so nothing is forwarded in that case.
                    course.CourseDate = System.DateTime.Parse(school.CourseDate, System.Globalization.CultureInfo.InvariantCulture);

                    this.Talk("main", "SendCourseInfoReceived", this, new object[] { course }, "SendCourseInfoProc");
                }

                this.Debug(CommandLevel.Method, "CUR_", serial, "END", "SendCourseInfoProc");
            }
        }

        /// <summary>
        /// Handles the server's reply to StartupConnectionManager; requests and calls made in other
        /// modes fall through without setting Handled.
        /// </summary>
        public void StartupConnectionManagerProc(object sender, ICommandEventArgs e)
        {
            if (RunType.NetworkTablet == this.RunMode && e.IsResponse)
            {
                var json = e.GetJsonValue();
                // Each setting stays an empty string when its key is absent, so "main" always
                // receives four strings.
                var folderSetting = string.Empty;
                var classSetting = string.Empty;
                var students = string.Empty;
                var teachers = string.Empty;
                // The value is passed on as its ToString() text, not parsed here; interpreting it
                // is left to the receiver.
                if (json.ContainsKey("FolderSetting"))
                {
                    folderSetting = json["FolderSetting"].ToString();
                }

                if (json.ContainsKey("ClassSetting"))
                {
                    classSetting = json["ClassSetting"].ToString();
                }

                if (json.ContainsKey("ClassSettingStudentList"))
                {
                    students = json["ClassSettingStudentList"].ToString();
                }

                if (json.ContainsKey("ClassSettingTeacherList"))
                {
                    teachers = json["ClassSettingTeacherList"].ToString();
                }

                this.Talk("main", "StartupConnectionManagerReceived", this, new object[] { folderSetting, classSetting, students, teachers }, "StartupConnectionManagerProc");
                // Handled is set only after the values have been forwarded to "main".
                e.Handled = true;
            }
        }
        #endregion For NetworkTablet
        #endregion Process Command
    }
}
