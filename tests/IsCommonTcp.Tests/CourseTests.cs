/*
 * Checks starting and closing a course from the teacher, including a second start while the course
 * runs and a close while none runs. The root keeps one course at a time and answers AlreadyStarted
 * to a second start without flagging an error. The tests count MCT ConnectionCert lines in the
 * root's log to see the teacher's sender pool open.
 */
using System.Collections.Generic;
using System.Reflection;

using Xunit;

using DalneVex.TCAT.Data;
using DalneVex.TCAT.Net;
using IsCommonTcp.Const;

using static IsCommonTcp.Tests.Classroom;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// The course: StartClasswork and CloseClasswork.
    /// </summary>
    public class CourseTests
    {
        [Fact]
        public void StartClassworkStartsTheCourseOnceAndReportsItsStudents()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Start(RunType.Teacher);
                teacher.Run((n, a) => n.Handler.StartClasswork(new IsCommonData.Model.CourseInfo(), n.Students));
                Assert.Equal(0, (int)Event(teacher, "resp", "TcpCourseChangedEventArgs", TCPCMD.CMD_COURSE_START)["ErrCode"]);
                // The pool opens after the start answer, so the root's log is polled until three
                // teacher ConnectionCert lines with network code 0 appear.
                Assert.True(SpinWaitFor(() => room.RootLines("MCT 0 -> TCAT_ROOT: ConnectionCert") == 3), "the sender pool did not open");
                room.Student(teacher);

                // the pool's connections break, the teacher's connection stays: commands go on it
                teacher.Run((n, a) => ((List<NetworkClient>)typeof(NetworkManagerBase).GetField("m_pool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(NetworkCore.Manager)).ForEach(pool => pool.Close()));

                // The second start finds the course running, so the root answers AlreadyStarted
                // and the course stays unchanged. The reopened pool adds two more certificate
                // lines, making 5 in all.
                teacher.Run((n, a) => n.Handler.StartClasswork(new IsCommonData.Model.CourseInfo(), n.Students));
                Event(teacher, "resp", "TcpCourseChangedEventArgs", TCPCMD.CMD_COURSE_ALWAYS_STARTED);
                Assert.True(SpinWaitFor(() => room.RootLines("MCT 0 -> TCAT_ROOT: ConnectionCert") == 5), "the sender pool did not open again");
                // A STUDENTSTATE response follows. The root builds it from its logged-in students,
                // so the one from Student() appears with id 101 and code 1.
                var status = Event(teacher, "resp", "TcpDefaultEventArgs", TCPCMD.CMD_STUDENTSTATE);
                Assert.Equal(101, (long)status["Value1"]["List"][0]["SysUserId"]);
                Assert.Equal(1, (int)status["Value1"]["List"][0]["NetworkCode"]);
            }
        }

        [Fact]
        public void CloseClassworkClosesTheCourseAndTheNetworks()
        {
            using (var room = new Classroom())
            {
                var idle = room.Start(RunType.Teacher);
                idle.Run((n, a) => n.Handler.CloseClasswork());
                // No course runs yet, so the root answers NoneCourse, which is code 6.
                Assert.Equal(6, (int)Event(idle, "resp", "TcpCourseChangedEventArgs", TCPCMD.CMD_COURSE_CLOSE)["ErrCode"]);

                var teacher = room.Teacher();
                var student = room.Student(teacher);
                teacher.Run((n, a) => n.Handler.CloseClasswork());
                Assert.Equal(0, (int)Event(teacher, "resp", "TcpCourseChangedEventArgs", TCPCMD.CMD_COURSE_CLOSE)["ErrCode"]);
                // After the close, both programs report their connection closed without an error.
                Assert.False((bool)Event(teacher, "resp", "TcpConnectionChangedEventArgs")["HasError"]);
                Assert.False((bool)Event(student, "resp", "TcpConnectionChangedEventArgs")["HasError"]);
            }
        }
    }
}
