// Stand-in for the classroom root server (TCAT_ROOT / NetworkServer), the program that the teacher
// and the student tablets connect to. It is not the real server: it keeps only the state that the
// library's jobs need (the course, the logged-in students) and uses the library for the wire format.
//
//   mono RootServer.exe PORT [SETTINGS.json]
//
// SETTINGS.json holds the answer to StartupConnectionManager: FolderSetting, ClassSetting,
// ClassSettingStudentList, ClassSettingTeacherList (empty when absent).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Newtonsoft.Json.Linq;

using IsCommonTcp.Const;

namespace RootServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var settings = (args.Length > 1) ? JObject.Parse(File.ReadAllText(args[1])) : new JObject();
            var root = new Root(settings);
            IsCommandCode.CoodinateCommandCode();

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("RootServer: listening on 127.0.0.1:{0}", port);
            while (true)
            {
                var tcp = listener.AcceptTcpClient();
                new Thread(() => root.Serve(tcp)) { IsBackground = true }.Start();
            }
        }
    }
}
