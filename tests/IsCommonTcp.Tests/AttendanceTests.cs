/*
 * Runs student logins, logouts and dropped connections through programs that Classroom starts
 * against the root server process, and checks the events that the student and the teacher each
 * raise. Each test builds its own Classroom, so every test gets its own registry working folder,
 * root process and program domains, and they are torn down when the test ends. Event waits up to
 * ten seconds for the named event and fails the test if it does not come.
 */
using System.Collections.Generic;

using Xunit;

using DalneVex.TCAT.Data;
using IsCommonData.Model;
using IsCommonTcp.Const;

using static IsCommonTcp.Tests.Classroom;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// Attendance: a student logs in, by id or by hand, logs out or drops its connection; the teacher sees it.
    /// </summary>
    public class AttendanceTests
    {
        [Fact]
        public void StudentLoginNeedsTheCourseAndItsStudentAndTellsTheTeacher()
        {
            using (var room = new Classroom())
            {
                var student = room.Start(RunType.NetworkTablet);
                student.Run((n, a) => n.Handler.StudentLogin(101, "u101"));
                // No teacher has started a course yet, so the root answers NoneCourse before it
                // looks at the student list.
                Event(student, "resp", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_RESPONSE_NONE);

                // The course's students come from Classroom.Ids (101 and 102), so id 999 is
                // outside the list and the root answers NoStudent.
                var teacher = room.Teacher();
                student.Run((n, a) => n.Handler.StudentLogin(999, "u999"));
                Event(student, "resp", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_RESPONSE_NOSTUDENT);

                student.Run((n, a) => n.Handler.StudentLogin(102, "u102"));
                // A successful login also raises InternalLoginCompleted on the student, with the
                // id in Value1 and the user id in Value2.
                var completed = Event(student, "resp", "TcpDefaultEventArgs", (uint)IsCommonData.Const.ClassworkActionType.Operation.InternalLoginCompleted);
                Assert.Equal(102, (long)completed["Value1"]);
                Assert.Equal("u102", (string)completed["Value2"]);
                Event(student, "resp", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_RESPONSE_SUCCESS);
                var entered = Event(teacher, "recv", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_LOGIN);
                // The root's network-code counter starts at 0 and skips 0, so the first login to a
                // fresh root gets 1. The two failed logins above did not use up a code, because
                // the counter only moves after the course and list checks pass.
                Assert.Equal(1, (int)entered["NetworkCode"]);
                Assert.Equal(102, (long)entered["SysUserId"]);
                Assert.Equal("127.0.0.1", (string)entered["IPAddress"]);
                Assert.Equal("u102", (string)entered["UserId"]);
                Assert.False((bool)entered["IsManualLogin"]);
                // The pool opens after the login answer, so the root's log is polled for up to ten
                // seconds until three NetworkTablet ConnectionCert lines carrying network code 0
                // appear.
                Assert.True(SpinWaitFor(() => room.RootLines("NetworkTablet 0 -> TCAT_ROOT: ConnectionCert") == 3), "the sender pool did not open");
            }
        }

        [Fact]
        public void StudentManualLoginTellsTheTeacherItsNameAndNumber()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Start(RunType.NetworkTablet);
                // The root sets the manual flag from the command name and passes the name and
                // number it received on to the teacher's notice.
                student.Run((n, a) => n.Handler.StudentManualLogin(new AuthorizedUser
                {
                    SysUserId = 101,
                    UserId = "u101",
                    User = new User { FirstName = "Hana", StudentNumber = "7" },
                    AuthorizedEntries = new List<AuthorizedEntry> { new AuthorizedEntry { GradeId = 1, ClassId = 2 } },
                }));
                Event(student, "resp", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_RESPONSE_SUCCESS);
                var entered = Event(teacher, "recv", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_LOGIN);
                Assert.Equal(101, (long)entered["SysUserId"]);
                Assert.True((bool)entered["IsManualLogin"]);
                Assert.Equal("Hana", (string)entered["UserName"]);
                Assert.Equal("7", (string)entered["StudentNumber"]);
            }
        }

        [Fact]
        public void StudentLogoutTellsTheTeacherAndTheStudentCanLogInAgain()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                // Student() has already used up both the student's success response and the
                // teacher's login event, so the teacher's next attendance event here is the
                // logout.
                var student = room.Student(teacher);
                // The root removes the student from the course's list but keeps network code 1
                // reserved while this connection stays open.
                student.Run((n, a) => n.Handler.StudentLogout(101));
                var exited = Event(teacher, "recv", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_LOGOUT);
                Assert.Equal(1, (int)exited["NetworkCode"]);
                Assert.Equal(101, (long)exited["SysUserId"]);

                student.Run((n, a) => n.Handler.StudentLogin(101, "u101"));
                Event(student, "resp", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_RESPONSE_SUCCESS);
                var entered = Event(teacher, "recv", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_LOGIN);
                // Code 1 is still held by the open connection, so the counter moves from 1 to 2. A
                // login again never reuses a code that the pool connections may still carry.
                Assert.Equal(2, (int)entered["NetworkCode"]);
                Assert.Equal(101, (long)entered["SysUserId"]);
            }
        }

        [Fact]
        public void DroppedStudentIsToldToTheTeacher()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                // Close drops the student's own connection without a logout. The root's
                // lost-connection handling removes the student and notifies the teacher, which
                // sees this as DISCONNECT.
                student.Run((n, a) => n.Handler.Close());
                var dropped = Event(teacher, "recv", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_DISCONNECT);
                Assert.Equal(1, (int)dropped["NetworkCode"]);
                Assert.Equal(101, (long)dropped["SysUserId"]);
                Assert.Equal("127.0.0.1", (string)dropped["IPAddress"]);
            }
        }
    }
}
