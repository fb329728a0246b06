/*
 * Checks that group, student and course information sent by the teacher reaches a logged-in
 * student as the expected events, and that StartupConnectionManager returns the root's startup
 * settings. The root relays the teacher's commands addressed to NetworkTablet to the logged-in
 * students that the header names, or to all of them when it names none. The student must log in
 * first, because only logged-in students are in the root's list.
 */
using System;
using System.Globalization;

using Newtonsoft.Json.Linq;
using Xunit;

using DalneVex.TCAT.Data;
using IsCommonData.Model;
using IsCommonTcp.Const;

using static IsCommonTcp.Tests.Classroom;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// Connection manager: group, student and course information to the students, and StartupConnectionManager.
    /// </summary>
    public class ConnectionManagerTests
    {
        [Fact]
        public void SendGroupInfoGivesTheStudentItsGroup()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                // The first of the course's students is 101, the one logged in. The group id
                // arrives as Value1 and the leader flag as Value2.
                teacher.Run((n, a) => n.Handler.SendGroupInfo(new TabletUser { User = n.Students[0].User, GroupId = 3, IsGroupLeader = true }, n.Students));
                var group = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_GROUP_INFO);
                Assert.Equal(3, (int)group["Value1"]);
                Assert.True((bool)group["Value2"]);
            }
        }

        [Fact]
        public void SendStudentInfoGivesTheStudentItsNameAndNumberAsText()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                // The first name, last name and attendance number arrive as Value1, Value2 and
                // Value3, with the number as text.
                teacher.Run((n, a) => n.Handler.SendStudentInfo(new TabletUser { User = new User { FirstName = "Hana", LastName = "Sato", DisplayAttendanceNumber = "12" } }, n.Students));
                var info = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_STUDENT_INFO);
                Assert.Equal("Hana", (string)info["Value1"]);
                Assert.Equal("Sato", (string)info["Value2"]);
                Assert.Equal("12", (string)info["Value3"]);
            }
        }

        [Fact]
        public void SendCourseInfoGivesTheStudentTheCourse()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                teacher.Run((n, a) => n.Handler.SendCourseInfo(new CourseInfo { GradeId = 1, ClassId = 2, SubjectId = 3, PeriodId = 4, CourseDate = new DateTime(2026, 12, 10, 9, 30, 0) }, n.Students));
                var course = Event(student, "recv", "TcpCourseChangedEventArgs", TCPCMD.CMD_COURSE_INFO)["Course"];
                // Exactly one TCPCMD field holds the course-info value, so the Cmd that the wait
                // matched cannot be another constant's.
                Assert.Single(typeof(TCPCMD).GetFields(), field => TCPCMD.CMD_COURSE_INFO.Equals(field.GetValue(null)));
                Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { (int)course["GradeId"], (int)course["ClassId"], (int)course["SubjectId"], (int)course["PeriodId"] });
                Assert.Equal(new DateTime(2026, 12, 10, 9, 30, 0), (DateTime)course["CourseDate"]);
                // Each program runs in its own AppDomain, so teacher and student get different
                // default thread cultures. A day above 12 cannot be read as a month, and en-US and
                // de-DE write day and month in opposite order, so the second send shows the date
                // survives the trip whatever culture either side uses.
                teacher.Run((n, a) => CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US"));
                student.Run((n, a) => CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE"));
                teacher.Run((n, a) => n.Handler.SendCourseInfo(new CourseInfo { CourseDate = new DateTime(2026, 12, 25, 9, 30, 0) }, n.Students));
                Assert.Equal(new DateTime(2026, 12, 25, 9, 30, 0), (DateTime)Event(student, "recv", "TcpCourseChangedEventArgs", TCPCMD.CMD_COURSE_INFO)["Course"]["CourseDate"]);
            }
        }

        [Fact]
        public void StartupConnectionManagerAnswersTheRootsSettings()
        {
            // ClassSettingTeacherList is left out, so the root fills it with an empty string,
            // which arrives as Value4.
            var startup = new JObject { ["FolderSetting"] = "C:\\Class", ["ClassSetting"] = "1-2", ["ClassSettingStudentList"] = "101,102" };
            using (var room = new Classroom(null, startup))
            {
                // No course or login is needed, because the root answers this request without
                // checking either.
                var student = room.Start(RunType.NetworkTablet);
                student.Run((n, a) => n.Handler.StartupConnectionManager());
                var settings = Event(student, "resp", "TcpDefaultEventArgs", TCPCMD.CMD_STARTUP_CONNECTION_MANAGER);
                Assert.Equal(new[] { "C:\\Class", "1-2", "101,102", string.Empty }, new[] { (string)settings["Value1"], (string)settings["Value2"], (string)settings["Value3"], (string)settings["Value4"] });
            }
        }
    }
}
