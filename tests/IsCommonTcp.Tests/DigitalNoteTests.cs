/*
 * Tests digital note commands between a Classroom teacher and students. They cover the control
 * value, the pre-start, start and stop steps of presentation, shared page, comparison and
 * groupwork, and the page data commands. Most tests send a pre-start or start to all students and
 * then a stop to n.Students[0] alone. A Wait on a second student that returns null shows the stop
 * was targeted. The last test sends raw commands through NetworkCore.Send, with headers from
 * Header, and checks which command codes they arrive under.
 */
using System.Collections.Generic;

using Xunit;

using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Data;
using DalneVex.TCAT.Net;
using IsCommonData.Model;
using IsCommonTcp.Const;

using static IsCommonTcp.Tests.Classroom;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// The digital note: control, presentation, shared page, comparison and groupwork.
    /// </summary>
    public class DigitalNoteTests
    {
        [Fact]
        public void DigitalNoteControlReachesTheStudent()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                teacher.Run((n, a) => n.Handler.DigitalNoteControl(4, n.Students));
                // The control value 4 is the only field checked.
                Assert.Equal(4, (int)Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_DIGITALNOTE_CONTROL)["Value1"]);
            }
        }

        [Fact]
        public void PresentationReachesTheStudent()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                var other = room.Student(teacher, 102);
                // The presenter goes out whole, and the student reads NetCode, the user's
                // SysUserId and a name back through nested fields, with SysUserId typed as long.
                teacher.Run((n, a) => n.Handler.PreStartPresentation(new TabletUser { NetCode = 1, User = new User { SysUserId = 101, FullName = "Hana Sato" } }, n.Students));
                var presenter = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_PRESTART_PRESENTATION)["Value1"];
                Assert.Equal(1, (int)presenter["NetCode"]);
                Assert.Equal(101, (long)presenter["User"]["SysUserId"]);
                Assert.Equal("Hana Sato", (string)presenter["User"]["FirstName"]);
                // Passing null still sends a presenter, whose SysUserId reads 0, so null does not
                // suppress the command.
                teacher.Run((n, a) => n.Handler.PreStartPresentation(null, n.Students));
                Assert.Equal(0, (long)Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_PRESTART_PRESENTATION)["Value1"]["User"]["SysUserId"]);
                teacher.Run((n, a) => n.Handler.StartPresentation(n.Students));
                Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_START_PRESENTATION);
                teacher.Run((n, a) => n.Handler.StopPresentation(new[] { n.Students[0] }));
                Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_STOP_PRESENTATION);
                Assert.Null(other.Wait("recv", "TcpDefaultEventArgs", TCPCMD.CMD_STOP_PRESENTATION, 1));
            }
        }

        [Fact]
        public void SharedPageGoesToTheStudentAndItsChoiceToTheTeacher()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                var other = room.Student(teacher, 102);
                // The shared page goes both ways: the teacher's 2 reaches the student, then the
                // student's own choice 3, sent without targets, reaches the teacher.
                teacher.Run((n, a) => n.Handler.PreStartShared(2, n.Students));
                Assert.Equal(2, (int)Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_PRESTART_SHARED)["Value1"]);
                student.Run((n, a) => n.Handler.PreStartShared(3));
                Assert.Equal(3, (int)Event(teacher, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_PRESTART_SHARED)["Value1"]);
                teacher.Run((n, a) => n.Handler.StartShared(n.Students));
                Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_START_SHARED);
                teacher.Run((n, a) => n.Handler.StopShared(new[] { n.Students[0] }));
                Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_STOP_SHARED);
                Assert.Null(other.Wait("recv", "TcpDefaultEventArgs", TCPCMD.CMD_STOP_SHARED, 1));
            }
        }

        [Fact]
        public void ComparisonReachesTheStudent()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                var other = room.Student(teacher, 102);
                // The two flags keep their order as Value1 and Value2. The stop carries its own
                // pair, reversed here so that a swap would show.
                teacher.Run((n, a) => n.Handler.StartComparison(true, false, n.Students));
                var start = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_START_COMPARISON);
                Assert.Equal(new[] { true, false }, new[] { (bool)start["Value1"], (bool)start["Value2"] });
                teacher.Run((n, a) => n.Handler.StopComparison(false, true, new[] { n.Students[0] }));
                var stop = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_STOP_COMPARISON);
                Assert.Equal(new[] { false, true }, new[] { (bool)stop["Value1"], (bool)stop["Value2"] });
                Assert.Null(other.Wait("recv", "TcpDefaultEventArgs", TCPCMD.CMD_STOP_COMPARISON, 1));
            }
        }

        [Fact]
        public void GroupworkReachesTheStudent()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                var other = room.Student(teacher, 102);
                // An empty group work info is enough, since only its presence in Value1 is
                // checked.
                teacher.Run((n, a) => n.Handler.PreStartGroupwork(new DigitalNoteGroupWorkInfo(), n.Students));
                Assert.NotNull(Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_PRESTART_GROUPWORK)["Value1"]);
                teacher.Run((n, a) => n.Handler.StartGroupwork(n.Students));
                Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_START_GROUPWORK);
                teacher.Run((n, a) => n.Handler.StopGroupwork(new[] { n.Students[0] }));
                Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_STOP_GROUPWORK);
                Assert.Null(other.Wait("recv", "TcpDefaultEventArgs", TCPCMD.CMD_STOP_GROUPWORK, 1));
            }
        }

        /// <summary>
        /// The WPF senders cannot run here; the commands that they build are received.
        /// </summary>
        [Fact]
        public void PagesThatTheWpfSendersBuildAreReceived()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                // An empty-string body under the SendShared code goes first. The name is passed as
                // Run's second argument and cast back inside the lambda.
                teacher.Run((n, name) => NetworkCore.Send(new Command(null, Header((string)name), string.Empty)), "SendShared");
                // Each sender name gets the same one-stroke action list, so each data code below
                // must yield "stroke" as Infos[0].
                foreach (var name in new[] { "SendPresentation", "SendShared", "SendGroupwork", "SendTemplatePage" })
                {
                    teacher.Run((n, a) => NetworkCore.Send(new Command(null, Header((string)a), new DigitalNoteActionInfoList { Infos = new List<string> { "stroke" }, ObjectInfos = new List<DigitalNoteObjectActionInfo>() })), name);
                }
                // The undefined-object command carries a single object action info rather than a
                // list.
                teacher.Run((n, a) => NetworkCore.Send(new Command(null, Header("SendUndefObject"), new DigitalNoteObjectActionInfo { Id = "o1", X = 1.5 })));

                // The codes follow the order in which the names were sent: presentation, shared,
                // groupwork, template page.
                foreach (var cmd in new[] { TCPCMD.CMD_DATA_PRESENTATION, TCPCMD.CMD_DATA_SHARED, TCPCMD.CMD_DATA_GROUPWORK, TCPCMD.CMD_SEND_TEMPLATEPAGE })
                {
                    Assert.Equal("stroke", (string)Event(student, "recv", "TcpDefaultEventArgs", cmd)["Value1"]["Infos"][0]);
                }
                // No second CMD_DATA_SHARED arrives, so the empty-bodied SendShared raised no
                // event and only the stroke list was received.
                Assert.Null(student.Wait("recv", "TcpDefaultEventArgs", TCPCMD.CMD_DATA_SHARED, 1));
                // Id and the fractional X survive, with X read as a double.
                var undefined = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_SEND_UNDEF_OBJECT_INFO)["Value1"];
                Assert.Equal("o1", (string)undefined["Id"]);
                Assert.Equal(1.5, (double)undefined["X"]);
            }
        }

        /// <summary>
        /// The header that the teacher's InternalDigitalNoteControlCommandHandler builds.
        /// </summary>
        private static DalneVex.TCAT.Commands.Headers.CommandHeaderVer1 Header(string name)
        {
            // The command type is the bitwise OR of the SERVER and CLIENT RunType bytes. The code
            // comes from the sender name through CommandCode.GetValue, and the header is marked
            // LOCAL with the PARAM_STR data type.
            return CommandHandlerBase.CreateHeader1((CommandType)((byte)RunType.SERVER | (byte)RunType.CLIENT), CommandCode.GetValue(name), RunType.LOCAL, CommandDataType.PARAM_STR, true);
        }
    }
}
