/*
 * Tests that desktop, image and thumbnail commands travel between a teacher and students built by
 * Classroom. Each step has one side Run a handler call, and then Event takes the matching
 * TcpDefaultEventArgs on the other side by command code, reading its fields by name. Start and
 * send commands go to n.Students, while the stop goes only to n.Students[0]. A second student's
 * Wait returning null shows that a targeted stop does not reach the others.
 */
using Xunit;

using DalneVex.TCAT.Data;
using IsCommonTcp.Const;

using static IsCommonTcp.Tests.Classroom;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// The teacher's desktop, images, and the students' thumbnails.
    /// </summary>
    public class DesktopTests
    {
        [Fact]
        public void DesktopIsSentToTheStudent()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                var other = room.Student(teacher, 102);
                teacher.Run((n, a) => n.Handler.StartDesktop(n.Students));
                Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_START_SENDDESKTOP);
                // The frame number 7 and the three bytes arrive unchanged as Value1 and Value2.
                teacher.Run((n, a) => n.Handler.SendDesktop(7, new byte[] { 1, 2, 3 }, n.Students));
                var desktop = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_IMAGE_SENDDESKTOP);
                Assert.Equal(7, (int)desktop["Value1"]);
                Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])desktop["Value2"]);
                // Only the first student is targeted, so the second student, created with 102,
                // must see no stop.
                teacher.Run((n, a) => n.Handler.StopDesktop(new[] { n.Students[0] }));
                Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_STOP_SENDDESKTOP);
                Assert.Null(other.Wait("recv", "TcpDefaultEventArgs", TCPCMD.CMD_STOP_SENDDESKTOP, 1));
            }
        }

        [Fact]
        public void SendImageGoesBothWaysAsBytesOrText()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                // The arguments map in order to Value1 through Value6, and the string goes out as
                // an object whose Id is read back.
                teacher.Run((n, a) => n.Handler.SendImage(2, 0, 4, "g1", new byte[] { 9, 8 }, true, n.Students));
                var image = Event(student, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_SENDIMAGE);
                Assert.Equal(new[] { 2, 0, 4 }, new[] { (int)image["Value1"], (int)image["Value2"], (int)image["Value3"] });
                Assert.Equal("g1", (string)image["Value4"]["Id"]);
                Assert.Equal(new byte[] { 9, 8 }, (byte[])image["Value5"]);
                Assert.True((bool)image["Value6"]);

                // The student uses the text overload with no target list. The teacher sees the
                // sender's network code 1, an empty Value5, and Value6 false even though true was
                // passed.
                student.Run((n, a) => n.Handler.SendImage(3, 0, 5, "g2", "a picture as text", true));
                var text = Event(teacher, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_SENDIMAGE);
                Assert.Equal(1, (int)text["NetworkCode"]);
                Assert.Equal(new[] { 3, 0, 5 }, new[] { (int)text["Value1"], (int)text["Value2"], (int)text["Value3"] });
                Assert.Equal("g2", (string)text["Value4"]["Id"]);
                Assert.Empty((byte[])text["Value5"]);
                Assert.False((bool)text["Value6"]);
            }
        }

        [Fact]
        public void StudentThumbnailReachesTheTeacher()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                // The thumbnail goes up with no target list and arrives tagged with the sending
                // student's network code.
                student.Run((n, a) => n.Handler.ChangeStudentThumbnailInfo(2, new byte[] { 4, 5, 6 }));
                var thumbnail = Event(teacher, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_STUDENT_THUMBNAIL);
                Assert.Equal(1, (int)thumbnail["NetworkCode"]);
                Assert.Equal(2, (int)thumbnail["Value1"]);
                Assert.Equal(new byte[] { 4, 5, 6 }, (byte[])thumbnail["Value2"]);
            }
        }
    }
}
