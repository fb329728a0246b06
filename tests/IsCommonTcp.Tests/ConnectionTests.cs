/*
 * Covers the client's connection-state events: a connect that fails, a root that goes away and
 * comes back, a deliberate Close, and a root that stops answering live checks. Classroom writes
 * any TcpSetting it is given as TcpSetting.json in the programs' working folder, and that is how
 * each test shortens the retry and live-check timing.
 */
using System.Threading;

using Xunit;

using DalneVex.TCAT.Data;
using IsCommonData.Setting;

using static IsCommonTcp.Tests.Classroom;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// Connect, a lost and recovered connection, Close, and the live check.
    /// </summary>
    public class ConnectionTests
    {
        [Fact]
        public void ConnectAnswersOthersAndClosedWhereNothingListens()
        {
            using (var room = new Classroom())
            {
                // Start itself asserts that the connect succeeded, with NewValue 1.
                room.Start(RunType.NetworkTablet);

                var nowhere = room.Start(RunType.Teacher, false);
                // The port right after the root's is not expected to have a listener, so the
                // connect fails at once and retries are reported as used up.
                nowhere.Run((n, port) => n.Handler.Connect("127.0.0.1", (int)port + 1), room.Port);
                var closed = Event(nowhere, "resp", "TcpConnectionChangedEventArgs");
                Assert.Equal(0, (int)closed["NewValue"]);
                Assert.True((bool)closed["HasError"]);
                Assert.True((bool)closed["HasRetryCountOver"]);
            }
        }

        [Fact]
        public void LostRootIsRecoveredInTimeElseRetryCountIsOver()
        {
            // With retries every second, up to three of them, the teacher reconnects when the root
            // is restarted after the first loss.
            using (var room = new Classroom(new TcpSetting { LiveCheckRetryInterval = 1, LiveCheckMaxRetryCount = 3 }))
            {
                var teacher = room.Start(RunType.Teacher);

                room.StopRoot();
                var lost = Event(teacher, "resp", "TcpConnectionChangedEventArgs");
                Assert.Equal(0, (int)lost["NewValue"]);
                Assert.True((bool)lost["HasError"]);
                Assert.False((bool)lost["HasRetryCountOver"]);
                room.StartRoot();
                Event(teacher, "resp", "TcpConnectionRecoveredEventArgs");

                room.StopRoot();
                // With no restart, the first lost event still has retries left, and a later one
                // reports them used up.
                Assert.False((bool)Event(teacher, "resp", "TcpConnectionChangedEventArgs")["HasRetryCountOver"]);
                Assert.True((bool)Event(teacher, "resp", "TcpConnectionChangedEventArgs")["HasRetryCountOver"]);
            }
        }

        [Fact]
        public void CloseEndsTheConnectionWithoutRetry()
        {
            using (var room = new Classroom(new TcpSetting { LiveCheckRetryInterval = 1 }))
            {
                var teacher = room.Start(RunType.Teacher);

                teacher.Run((n, a) => n.Handler.Close());
                var closed = Event(teacher, "resp", "TcpConnectionChangedEventArgs");
                Assert.Equal(0, (int)closed["NewValue"]);
                Assert.False((bool)closed["HasError"]);
                // After a deliberate Close, no recovery follows within three seconds, even though
                // retries are set to run every second.
                Assert.Null(teacher.Wait("resp", "TcpConnectionRecoveredEventArgs", 0, 3));
            }
        }

        [Fact]
        public void RootThatStopsAnsweringLiveChecksCountsAsLost()
        {
            // Live checks run every 5 seconds with a 6-second receive timeout, so the 7-second
            // wait spans at least one answered check and shows that a healthy root raises no
            // change.
            var setting = new TcpSetting { LiveCheckConnectToStart = true, LiveCheckInterval = 5, LiveCheckReceiveTimeout = 6, UsedConnectionRetry = false };
            using (var room = new Classroom(setting))
            {
                var teacher = room.Start(RunType.Teacher);
                Assert.Null(teacher.Wait("resp", "TcpConnectionChangedEventArgs", 0, 7));

                // SIGSTOP freezes the root without closing its sockets, so only the unanswered
                // live check can reveal the loss. That is why the wait is lengthened to 15
                // seconds.
                room.SignalRoot("STOP");
                var lost = Event(teacher, "resp", "TcpConnectionChangedEventArgs", 0, 15);
                room.SignalRoot("CONT");
                Assert.True((bool)lost["HasError"]);
            }
        }
    }
}
