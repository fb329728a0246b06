using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

using DalneVex.TCAT.Data;
using IsCommonData.Setting;
using IsCommonTcp.Const;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// The root server stand-in on a free loopback port, and programs in AppDomains of their own,
    /// with a working folder of their own (the registry's WorkingFolder).
    /// </summary>
    public sealed class Classroom : IDisposable
    {
        #region Field

        /// <summary>
        /// The course's students.
        /// </summary>
        public static readonly long[] Ids = { 101, 102 };

        private readonly List<Node> m_nodes = new List<Node>();
        private readonly List<string> m_output = new List<string>();
        private readonly string m_settings;
        private readonly object m_workingFolder;
        private Process m_root;

        #endregion

        #region Constructor

        /// <param name="setting">The network settings that the programs find; null for none.</param>
        /// <param name="startup">The root's StartupConnectionManager settings; null for none.</param>
        public Classroom(TcpSetting setting = null, JObject startup = null)
        {
            // A new folder for each room, so no test sees another's files.
            Folder = Path.Combine(Path.GetTempPath(), "IsCommonTcp.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // WorkingFolder is one per user, which is why the assembly turns off parallel tests.
            // The old value is kept so that Dispose can put it back.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\IsCommon"))
            {
                m_workingFolder = key.GetValue("WorkingFolder");
                key.SetValue("WorkingFolder", Folder);
            }
            if (setting != null)
            {
                // Written before any program starts, so that each one finds it.
                File.WriteAllText(SettingPath, JsonConvert.SerializeObject(setting));
            }
            if (startup != null)
            {
                // When there is no startup file this stays null, and the root is then given only
                // its port.
                m_settings = Path.Combine(Folder, "startup.json");
                File.WriteAllText(m_settings, startup.ToString());
            }

            // Port 0 lets the system pick a free port. The listener is stopped so that the root
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            StartRoot();
        }

        #endregion

        #region Property

        public string Folder { get; private set; }

        public string SettingPath => Path.Combine(Folder, "TcpSetting.json");

        public int Port { get; private set; }

        #endregion

        #region Method

        public void StartRoot()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RootServer.exe");
            var root = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} {2}", exe, Port, m_settings))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // The first line is the root's "listening" line. Waiting for it keeps a program from
            // connecting before the root listens.
            root.StandardOutput.ReadLine();
            // The rest of the output is kept for RootLines. It is locked because RootLines reads
            // it from the test thread.
            new Thread(() =>
            {
                for (string line; (line = root.StandardOutput.ReadLine()) != null; )
                {
                    lock (m_output)
                    {
                        m_output.Add(line);
                    }
                }
            }) { IsBackground = true }.Start();
            m_root = root;
        }

        public void StopRoot()
        {
            // Waiting for the exit lets StartRoot bind the same Port again.
            m_root.Kill();
            m_root.WaitForExit();
        }

        /// <summary>
        /// A program started with its role; connected unless told otherwise.
        /// </summary>
        public Node Start(RunType role, bool connect = true)
        {
            // Each program runs in a domain of its own, with the role and a count in its name, so
            // two programs never share static state.
            var domain = AppDomain.CreateDomain(role.ToString() + m_nodes.Count, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            var node = (Node)domain.CreateInstanceAndUnwrap(typeof(Node).Assembly.FullName, typeof(Node).FullName);
            m_nodes.Add(node);
            node.Start(role, Ids);
            if (connect)
            {
                node.Run((n, port) => n.Handler.Connect("127.0.0.1", (int)port), Port);
                Assert.Equal(1, (int)Event(node, "resp", "TcpConnectionChangedEventArgs")["NewValue"]);
            }
            return node;
        }

        /// <summary>
        /// A teacher whose course runs.
        /// </summary>
        public Node Teacher()
        {
            var teacher = Start(RunType.Teacher);
            // The course's students are the Ids that node.Start was given.
            teacher.Run((n, a) => n.Handler.StartClasswork(new IsCommonData.Model.CourseInfo(), n.Students));
            Event(teacher, "resp", "TcpCourseChangedEventArgs", TCPCMD.CMD_COURSE_START);
            return teacher;
        }

        /// <summary>
        /// A student logged in with the id; the teacher has seen it enter.
        /// </summary>
        public Node Student(Node teacher, long id = 101)
        {
            var student = Start(RunType.NetworkTablet);
            student.Run((n, i) => n.Handler.StudentLogin((long)i, "u" + i), id);
            Event(student, "resp", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_RESPONSE_SUCCESS);
            Event(teacher, "recv", "TcpAttendanceChangedEventArgs", TCPCMD.CMD_ATTENDANCE_LOGIN);
            return student;
        }

        /// <summary>
        /// How many lines of the root's output hold the text.
        /// </summary>
        public int RootLines(string text)
        {
            lock (m_output)
            {
                return m_output.Count(line => line.Contains(text));
            }
        }

        /// <summary>
        /// Stops (SIGSTOP) or lets go on (SIGCONT) the root server stand-in.
        /// </summary>
        public void SignalRoot(string signal)
        {
            Process.Start("kill", "-" + signal + " " + m_root.Id).WaitForExit();
        }

        /// <summary>
        /// The node's next event of the kind and type (and Cmd), which must come.
        /// </summary>
        public static JObject Event(Node node, string kind, string type, uint cmd = 0, int seconds = 10)
        {
            var json = node.Wait(kind, type, cmd, seconds);
            // A missing event fails here with its kind, type and Cmd, rather than when a null is
            // parsed.
            Assert.True(json != null, kind + " " + type + " " + cmd + " did not come.");
            return JObject.Parse(json);
        }

        /// <summary>
        /// Whether the condition comes true within 10 seconds.
        /// </summary>
        public static bool SpinWaitFor(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, 10000);
        }

        /// <summary>
        /// Closes the programs and stops the root. The domains stay loaded: Mono (seen on arm64)
        /// may crash when an unload aborts a domain's waiting threads.
        /// </summary>
        public void Dispose()
        {
            m_nodes.ForEach(node => node.Run((n, a) => n.Handler.Close()));
            if (!m_root.HasExited)
            {
                StopRoot();
            }
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\IsCommon"))
            {
                // Null means the value did not exist before the room, so it is removed rather than
                // set.
                if (m_workingFolder == null)
                {
                    key.DeleteValue("WorkingFolder");
                }
                else
                {
                    key.SetValue("WorkingFolder", m_workingFolder);
                }
            }
            Directory.Delete(Folder, true);
        }

        #endregion
    }
}
