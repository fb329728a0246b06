/*
 * Tests message, application and speed quiz commands between a Classroom teacher and student. Each
 * step has one side Run a handler call, and the other side takes the matching TcpDefaultEventArgs
 * by command code, reading its Value fields in argument order. The speed quiz runs its steps in
 * sequence, all with quiz number 5: preparation, which the student answers, then start, the
 * student's buzz, the teacher's answer and stop.
 */
using Xunit;

using DalneVex.TCAT.Data;
using IsCommonData.Const;
using IsCommonData.Setting;
using IsCommonTcp.Const;

using static IsCommonTcp.Tests.Classroom;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// Messages, applications and the speed quiz.
    /// </summary>
    public class MessageTests
    {
        [Fact]
        public void SendMessageReachesTheStudentWithItsType()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                teacher.Run((n, a) => n.Handler.SendMessage("Hand in", MessageType.NOTIFY, n.Students));
                var notify = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_MESSAGE);
                Assert.Equal("Hand in", (string)notify["Value1"]);
                Assert.Equal(MessageType.NOTIFY, (MessageType)(int)notify["Value2"]);

                // With no type and no targets, the message still reaches the student, and its type
                // arrives as WARNING.
                teacher.Run((n, a) => n.Handler.SendMessage("Quiet"));
                var plain = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_MESSAGE);
                Assert.Equal("Quiet", (string)plain["Value1"]);
                Assert.Equal(MessageType.WARNING, (MessageType)(int)plain["Value2"]);
            }
        }

        [Fact]
        public void ExecuteApplicationReachesTheStudentUnlessItsPathIsEmpty()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                // An empty path sends nothing, so the event taken next belongs to the second call.
                // The final Wait returning null confirms that only one arrived.
                teacher.Run((n, a) => n.Handler.ExecuteApplication(new ApplicationSetting { Execute = true, Path = string.Empty }, n.Students));
                teacher.Run((n, a) => n.Handler.ExecuteApplication(new ApplicationSetting { Execute = true, Path = "calc.exe", CommandLine = "/x" }, n.Students));
                var run = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_EXECUTEAPPLICATION);
                Assert.Equal("calc.exe", (string)run["Value1"]);
                Assert.Equal("/x", (string)run["Value2"]);
                // Value3 carries the Execute flag.
                Assert.True((bool)run["Value3"]);
                Assert.Null(student.Wait("recv", "TcpDefaultEventArgs", TCPCMD.CMD_EXECUTEAPPLICATION, 1));
            }
        }

        [Fact]
        public void SpeedQuizRunsBetweenTeacherAndStudent()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                teacher.Run((n, a) => n.Handler.SpeedQuizPreparationV2(5, n.Students));
                Assert.Equal(5, (int)Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_SPEEDQUIZ_PREPARATION)["Value1"]);
                // The preparation is answered, and the teacher gets a resp event from network code
                // 1.
                Assert.Equal(1, (int)Event(teacher, "resp", "TcpDefaultEventArgs", TCPCMD.CMD_SPEEDQUIZ_PREPARATION)["NetworkCode"]);

                teacher.Run((n, a) => n.Handler.SpeedQuizStartV2(5, n.Students));
                Assert.Equal(5, (int)Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_SPEEDQUIZ_START)["Value1"]);

                // The buzz has no target list and reaches the teacher with the buzzing student's
                // code.
                student.Run((n, a) => n.Handler.SpeedQuizBuzzV2(5));
                var buzz = Event(teacher, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_SPEEDQUIZ_BUZZ);
                Assert.Equal(1, (int)buzz["NetworkCode"]);
                Assert.Equal(5, (int)buzz["Value1"]);

                // The quiz number and the flag arrive as Value1 and Value2.
                teacher.Run((n, a) => n.Handler.SpeedQuizAnswerV2(5, true, n.Students));
                var answer = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_SPEEDQUIZ_ANSWER);
                Assert.Equal(5, (int)answer["Value1"]);
                Assert.True((bool)answer["Value2"]);

                // Stop carries only its flag.
                teacher.Run((n, a) => n.Handler.SpeedQuizStopV2(true, n.Students));
                Assert.True((bool)Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_SPEEDQUIZ_STOP)["Value1"]);
            }
        }
    }
}
