// Stand-in for the classroom root server (TCAT_ROOT): its state and its answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

using Newtonsoft.Json.Linq;

using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Data;
using DalneVex.TCAT.Data.JsonData;
using DalneVex.TCAT.Net;

namespace RootServer
{
    /// <summary>
    /// Routes the nodes' commands and answers those addressed to the root: the handshake, the live
    /// check, the course, the attendance and StartupConnectionManager.
    /// </summary>
    internal class Root
    {
        #region Field

        private static readonly string[] StartupKeys = { "FolderSetting", "ClassSetting", "ClassSettingStudentList", "ClassSettingTeacherList" };

        private readonly object m_lock = new object();
        private readonly JObject m_settings;
        private readonly Dictionary<byte, Node> m_students = new Dictionary<byte, Node>();

        /// <summary>
        /// Every network code that a student's own connection was given, kept after a logout until
        /// that connection is lost: its pool connections' commands still carry it.
        /// </summary>
        private readonly Dictionary<byte, Node> m_connections = new Dictionary<byte, Node>();
        private Node m_teacher;
        private JCourseInfoData m_course;
        private short m_courseNo;
        private byte m_lastNetCode;

        #endregion

        #region Constructor

        public Root(JObject settings)
        {
            m_settings = settings;
        }

        #endregion

        #region Method

        /// <summary>
        /// Reads a connection's commands until it ends.
        /// </summary>
        public void Serve(TcpClient tcp)
        {
            var node = new Node(tcp);
            try
            {
                Command command;
                while ((command = NetworkCore.Read(node.Stream)) != null)
                {
                    lock (m_lock)
                    {
                        Handle(node, command);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("RootServer: {0}", ex.Message);
            }
            tcp.Close();
            lock (m_lock)
            {
                Lost(node);
            }
        }

        private void Handle(Node node, Command command)
        {
            var header = command.Header;
            var args = new CommandEventArgs(command);
            var name = CommandCode.GetName(header.CommandCode);
            Console.WriteLine("RootServer: {0} {1} -> {2}: {3}", args.GetSenderType(), header.NetworkCode, header.DestType, name ?? header.CommandCode.ToString("X8"));

            if ("ConnectionCert" == name)
            {
                node.Role = args.GetSenderType();
                node.IsPool = (bool)args.GetJsonValue()["p"];
                if (!node.IsPool && RunType.Teacher == node.Role)
                {
                    m_teacher = node;
                }
                Answer(node, command, ClassworkErrorCode.OK);
            }
            else if ("LiveCheck" == name)
            {
                Answer(node, command, ClassworkErrorCode.OK);
            }
            else if (RunType.TCAT_ROOT == header.DestType)
            {
                Request(Owner(node, command), name, command, args);
            }
            else if (RunType.Teacher == header.DestType)
            {
                m_teacher?.Write(command);
            }
            else if (RunType.NetworkTablet == header.DestType)
            {
                foreach (var student in m_students.Where(s => header.Users.Count == 0 || header.Users.Contains(s.Key)).ToList())
                {
                    student.Value.Write(command);
                }
            }
        }

        /// <summary>
        /// The requests to the root.
        /// </summary>
        private void Request(Node node, string name, Command command, CommandEventArgs args)
        {
            switch (name)
            {
                case "StartCourse":
                    if (m_course != null)
                    {
                        Answer(node, command, ClassworkErrorCode.AlreadyStarted);
                        return;
                    }
                    m_course = args.GetJsonValue<JCourseInfoData>();
                    m_courseNo++;
                    Answer(node, command, (m_course == null) ? ClassworkErrorCode.NoneCourse : ClassworkErrorCode.OK);
                    return;

                case "CloseCourse":
                    if (m_course == null)
                    {
                        Answer(node, command, ClassworkErrorCode.NoneCourse);
                        return;
                    }
                    m_course = null;
                    foreach (var student in m_students.Values)
                    {
                        Notify(student, "CourseClosed", null);
                    }
                    m_students.Clear();
                    Answer(node, command, ClassworkErrorCode.OK);
                    return;

                case "StudentStatus":
                    var list = new JStudentNetList();
                    list.List.AddRange(m_students.Values.Select(s => new JUserInfoData { SysUserId = s.SysUserId, UserId = s.UserId, NetworkCode = s.NetCode }));
                    Answer(node, command, ClassworkErrorCode.OK, list);
                    return;

                case "StudentLogin":
                case "StudentManualLogin":
                    Login(node, name, command, args.GetJsonValue());
                    return;

                case "StudentLogout":
                    if (m_students.Remove(node.NetCode))
                    {
                        Notify(m_teacher, "ExitStudent", Notice(node));
                    }
                    return;

                case "StartupConnectionManager":
                    var answer = new JObject();
                    foreach (var key in StartupKeys)
                    {
                        answer[key] = m_settings[key] ?? string.Empty;
                    }
                    Answer(node, command, ClassworkErrorCode.OK, answer);
                    return;
            }
        }

        /// <summary>
        /// A student's login: "6" when no course runs, "8" when the student is not in it, else a new
        /// network code, and the teacher is told.
        /// </summary>
        private void Login(Node node, string name, Command command, System.Collections.Hashtable json)
        {
            var sysUserId = (long)json["c"];
            if (m_course == null || m_course.StudentList == null || !m_course.StudentList.Contains(sysUserId))
            {
                Answer(node, command, (m_course == null) ? ClassworkErrorCode.NoneCourse : ClassworkErrorCode.NoStudent);
                return;
            }

            do
            {
                m_lastNetCode++;
            }
            while (m_lastNetCode == 0 || m_connections.ContainsKey(m_lastNetCode));

            node.NetCode = m_lastNetCode;
            node.SysUserId = sysUserId;
            node.UserId = json["u"] as string;
            node.IsManualLogin = "StudentManualLogin" == name;
            node.UserName = json["fn"] as string;
            node.StudentNumber = json["sn"] as string;
            m_students[node.NetCode] = node;
            m_connections[node.NetCode] = node;

            Answer(node, command, ClassworkErrorCode.OK, new JObject { ["c"] = node.SysUserId, ["u"] = node.UserId, ["r"] = node.NetCode, ["g"] = m_courseNo });
            var notice = Notice(node);
            notice["m"] = node.IsManualLogin;
            notice["fn"] = node.UserName;
            notice["sn"] = node.StudentNumber;
            Notify(m_teacher, "EnterStudent", notice);
        }

        /// <summary>
        /// A lost connection of a logged-in student is told to the teacher.
        /// </summary>
        private void Lost(Node node)
        {
            if (node.IsPool)
            {
                return;
            }
            if (m_teacher == node)
            {
                m_teacher = null;
            }
            foreach (var code in m_connections.Where(c => c.Value == node).Select(c => c.Key).ToList())
            {
                m_connections.Remove(code);
            }
            Node student;
            if (m_students.TryGetValue(node.NetCode, out student) && student == node)
            {
                m_students.Remove(node.NetCode);
                Notify(m_teacher, "DiconnectedStudent", Notice(node));
            }
        }

        /// <summary>
        /// The node that a command is from: a pool connection's commands belong to the teacher or to
        /// the student's own connection whose network code they carry, logged in or not.
        /// </summary>
        private Node Owner(Node node, Command command)
        {
            Node student;
            if (!node.IsPool)
            {
                return node;
            }
            if (RunType.Teacher == node.Role)
            {
                return m_teacher ?? node;
            }
            return m_connections.TryGetValue(command.Header.NetworkCode, out student) ? student : node;
        }

        private static JObject Notice(Node node)
        {
            return new JObject { ["n"] = node.NetCode, ["c"] = node.SysUserId, ["ip"] = node.IPAddress, ["u"] = node.UserId };
        }

        /// <summary>
        /// Answers a request; a failure carries its code as text ("e").
        /// </summary>
        private static void Answer(Node node, Command request, ClassworkErrorCode code, object body = null)
        {
            var failed = ClassworkErrorCode.OK != code && ClassworkErrorCode.AlreadyStarted != code;
            var header = CommandHandlerBase.CreateHeader1(CommandType.Response | (CommandType)RunType.TCAT_ROOT, request.Header.CommandCode, node.Role, CommandDataType.RESPONSE, false);
            header.UniqueId = request.Header.UniqueId;
            header.ResponseCode = (short)code;
            header.HasError = failed;
            node.Write(new Command(null, header, failed ? new JObject { ["e"] = ((int)code).ToString() } : body ?? new JObject()));
        }

        private static void Notify(Node node, string name, JObject body)
        {
            if (node == null)
            {
                return;
            }
            var header = CommandHandlerBase.CreateHeader1(CommandType.Notify | (CommandType)RunType.TCAT_ROOT, CommandCode.GetValue(name), node.Role, CommandDataType.Json, false);
            node.Write(new Command(null, header, body ?? new JObject()));
        }

        #endregion
    }
}
