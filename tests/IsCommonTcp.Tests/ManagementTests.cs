/*
 * Tests management commands: each lock and unlock pair, power control, and battery and radio info.
 * A lock test sends the on state and then the off state. For each, it takes the student's
 * TcpChangeStudentStateEventArgs and the answer that reaches the teacher as a resp event. Power
 * control is checked through the student's trace, and battery info goes from student to teacher.
 */
using Xunit;

using DalneVex.TCAT.Data;
using IsCommonData.Const;
using IsCommonTcp.Const;

using static IsCommonTcp.Tests.Classroom;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// Management: the locks, power control, and battery and radio information.
    /// </summary>
    public class ManagementTests
    {
        /// <summary>
        /// Each lock on, then off, and the student's answers.
        /// </summary>
        [Theory]
        [InlineData(StudentStateType.Lock, StudentStateType.Unlock)]
        [InlineData(StudentStateType.WebLock, StudentStateType.WebUnlock)]
        [InlineData(StudentStateType.PrinterLock, StudentStateType.PrinterUnlock)]
        public void LockReachesTheStudentAndItsAnswerTheTeacher(StudentStateType on, StudentStateType off)
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                foreach (var state in new[] { on, off })
                {
                    // The state is passed as Run's second argument and mapped back to the handler
                    // call that produces it.
                    teacher.Run((n, s) =>
                    {
                        switch ((StudentStateType)s)
                        {
                            case StudentStateType.Lock: n.Handler.Lock("Eyes front", n.Students); break;
                            case StudentStateType.Unlock: n.Handler.UnLock(n.Students); break;
                            case StudentStateType.WebLock: n.Handler.WebLock(n.Students); break;
                            case StudentStateType.WebUnlock: n.Handler.UnWebLock(n.Students); break;
                            case StudentStateType.PrinterLock: n.Handler.PrinterLock(n.Students); break;
                            case StudentStateType.PrinterUnlock: n.Handler.UnPrinterLock(n.Students); break;
                        }
                    }, state);
                    var changed = Event(student, "recv", "TcpChangeStudentStateEventArgs");
                    Assert.Equal(state, (StudentStateType)(int)changed["State"]);
                    // Only Lock carries a message, and every other state arrives with an empty
                    // one.
                    Assert.Equal(state == StudentStateType.Lock ? "Eyes front" : string.Empty, (string)changed["Message"]);
                    // The answer names the student by network code 1 and echoes the new state in
                    // Value1.
                    var answer = Event(teacher, "resp", "TcpDefaultEventArgs", TCPCMD.CMD_CHANGE_STUDENTSTATE);
                    Assert.Equal(1, (int)answer["NetworkCode"]);
                    Assert.Equal(state, (StudentStateType)(int)answer["Value1"]);
                }
            }
        }

        [Fact]
        public void PowerControlReachesTheStudentAndIsLogged()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                teacher.Run((n, a) => n.Handler.DoPowerControl(2, n.Students));
                // The student has no Proc for code 0x08000009, so arrival is shown by the trace
                // line rather than by an event.
                Assert.True(student.Traced("CODE[0x08000009] has no Proc"));
            }
        }

        [Fact]
        public void BatteryRadioInfoReachesTheTeacher()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                // The values 80 and 3 arrive in order as Value1 and Value2, tagged with the
                // sender's network code.
                student.Run((n, a) => n.Handler.ChangeBatteryRadioInfo(80, 3));
                var info = Event(teacher, "recv", "TcpDefaultEventArgs", TCPCMD.CMD_BATTERY_AND_RADIO);
                Assert.Equal(1, (int)info["NetworkCode"]);
                Assert.Equal(80, (int)info["Value1"]);
                Assert.Equal(3, (int)info["Value2"]);
            }
        }
    }
}
