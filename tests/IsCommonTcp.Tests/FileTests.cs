/*
 * Tests file commands between a Classroom teacher and students: plain and recovery transfers,
 * running managed files, digital note transfer, recovery and saving, and distribution history
 * recovery. File builds one fixed TcpTransFile so that each test can compare its fields on
 * arrival. Transfers are answered: after the receiver's event, the sender gets a resp
 * TcpTransFileResponseEventArgs that names the target and mode and reports completion. The other
 * commands are checked on the receiving side only.
 */
using System;
using System.IO;
using System.Linq;

using Xunit;

using DalneVex.TCAT.Data;
using IsCommonData.Const.FileManager;
using IsCommonData.Model;

using static IsCommonTcp.Tests.Classroom;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// Files: transfer and recovery, managed files, digital notes, distribution histories, note saving.
    /// </summary>
    public class FileTests
    {
        /// <summary>
        /// Every field set here is checked in the first test, and only the name varies between
        /// calls.
        /// </summary>
        private static TcpTransFile File(string name)
        {
            return new TcpTransFile { FileName = name, FileType = typeof(FileInfo), FileData = new byte[] { 1, 2, 3 }, SavedRun = true, DistributionDirectoryPath = "dist" };
        }

        [Fact]
        public void FileTransferReachesTheOtherSideAndIsAnswered()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                // Both modes take the same path, so each transfer and its answer are taken before
                // the next mode is sent.
                foreach (var mode in new[] { TcpTransMode.Regular, TcpTransMode.Recovery })
                {
                    // The mode is passed as Run's second argument and cast back inside the lambda.
                    teacher.Run((n, m) => n.Handler.FileTransfer(File("a.txt"), (TcpTransMode)m, n.Students), mode);
                    var received = Event(student, "recv", "TcpTransFileEventArgs");
                    Assert.Equal(mode, (TcpTransMode)(int)received["TransMode"]);
                    Assert.Equal("a.txt", (string)received["TransFile"]["FileName"]);
                    Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])received["TransFile"]["FileData"]);
                    Assert.True((bool)received["TransFile"]["SavedRun"]);
                    Assert.Equal("dist", (string)received["TransFile"]["DistributionDirectoryPath"]);
                    // FileType is a Type when sent but arrives as a string, so the test only
                    // checks that the type's full name appears in it.
                    Assert.Contains("System.IO.FileInfo", (string)received["TransFile"]["FileType"]);
                    var answer = Event(teacher, "resp", "TcpTransFileResponseEventArgs");
                    Assert.Equal(TcpTransTarget.File, (TcpTransTarget)(int)answer["TransTarget"]);
                    Assert.Equal(mode, (TcpTransMode)(int)answer["TransMode"]);
                    Assert.True((bool)answer["Completed"]);
                }

                // A student can send a file too, and the answer then comes back to the student.
                student.Run((n, a) => n.Handler.FileTransfer(File("b.txt"), TcpTransMode.Regular, n.Students));
                Assert.Equal("b.txt", (string)Event(teacher, "recv", "TcpTransFileEventArgs")["TransFile"]["FileName"]);
                Assert.True((bool)Event(student, "resp", "TcpTransFileResponseEventArgs")["Completed"]);
            }
        }

        [Fact]
        public void RunManagedFilesReachesTheStudentAndIsNotAnswered()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                teacher.Run((n, a) => n.Handler.RunManagedFiles(new[] { "/a.pdf", "/b.pdf" }, n.Students));
                // The paths are sorted before comparing, so their arrival order does not matter.
                var paths = Event(student, "recv", "TcpRunManageFileEventArgs")["VirtualFilePaths"].Select(p => (string)p).OrderBy(p => p);
                Assert.Equal(new[] { "/a.pdf", "/b.pdf" }, paths);
                // The teacher, as sender, gets no event for this command.
                Assert.Null(teacher.Wait("recv", "TcpRunManageFileEventArgs", 0, 1));
            }
        }

        [Fact]
        public void DigitalNoteTransferReachesTheStudentAndIsAnswered()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                teacher.Run((n, a) => n.Handler.DigitalNoteTransfer(File("note.dnt"), n.Students));
                Assert.Equal("note.dnt", (string)Event(student, "recv", "TcpDigitalNoteTransEventArgs")["TransFile"]["FileName"]);
                var answer = Event(teacher, "resp", "TcpTransFileResponseEventArgs");
                // Note transfers answer with the DigitalNote target and the Regular mode, though
                // no mode was passed.
                Assert.Equal(TcpTransTarget.DigitalNote, (TcpTransTarget)(int)answer["TransTarget"]);
                Assert.Equal(TcpTransMode.Regular, (TcpTransMode)(int)answer["TransMode"]);
                Assert.True((bool)answer["Completed"]);
            }
        }

        [Fact]
        public void DigitalNoteRecoveryReachesTheStudent()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                teacher.Run((n, a) => n.Handler.DigitalNoteRecovery(n.Students, true));
                // The flag passed with the recovery arrives as EnableSavedNotePageOnly.
                Assert.True((bool)Event(student, "recv", "TcpDigitalNoteRecoveryEventArgs")["EnableSavedNotePageOnly"]);
            }
        }

        [Fact]
        public void DistributionFileRecoveryGivesTheStudentTheHistories()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                teacher.Run((n, a) => n.Handler.DistributionFileRecovery(new[]
                {
                    new DistributionFileHistory { FileName = "a.pdf", DistributionPath = "/dist", DisributionDate = new DateTime(2026, 12, 10, 9, 0, 0, DateTimeKind.Utc), RecoveryTrySave = true, TrySaveWaitCount = 3, TrySaveWaitInterval = 10 },
                }, n.Students));
                // One history was sent, so Single both fetches it and fails on any other count.
                var history = Event(student, "recv", "TcpDistributionFileRecoveryEventArgs")["RecoveryFiles"].Single();
                Assert.Equal("a.pdf", (string)history["FileName"]);
                Assert.Equal("/dist", (string)history["DistributionPath"]);
                // The received date goes through ToUniversalTime before comparing, so it matches
                // whatever DateTimeKind it arrives with as long as the instant is the same.
                Assert.Equal(new DateTime(2026, 12, 10, 9, 0, 0, DateTimeKind.Utc), ((DateTime)history["DisributionDate"]).ToUniversalTime());
                Assert.True((bool)history["RecoveryTrySave"]);
                // Both wait values come back as ints, compared as one pair.
                Assert.Equal(new[] { 3, 10 }, new[] { (int)history["TrySaveWaitCount"], (int)history["TrySaveWaitInterval"] });
            }
        }

        [Fact]
        public void DigitalNoteSaveReachesTheStudent()
        {
            using (var room = new Classroom())
            {
                var teacher = room.Teacher();
                var student = room.Student(teacher);
                teacher.Run((n, a) => n.Handler.DigitalNoteSave(n.Students, true));
                // Like recovery, saving carries only the EnableSavedNotePageOnly flag.
                Assert.True((bool)Event(student, "recv", "TcpDisitalNoteSaveEventArgs")["EnableSavedNotePageOnly"]);
            }
        }
    }
}
