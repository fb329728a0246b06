// A program's part, as short as it goes: start the library as teacher or student, connect to the
// root server, print every event, and run the first job of its side.
//
//   mono Example.exe teacher HOST PORT SYSUSERID...   start a classwork for the students, lock them as they log in
//   mono Example.exe student HOST PORT SYSUSERID USERID   log in
using System;
using System.Linq;

using Newtonsoft.Json;

using DalneVex;
using DalneVex.TCAT.Data;
using IsCommonData.Const;
using IsCommonData.Model;
using IsCommonTcp.ActionHandlers;
using IsCommonTcp.Const;
using IsCommonTcp.EventArgs;

namespace Example
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var teacher = "teacher" == args[0];
            var handler = new ActionHandler(new LogUtil(), teacher ? RunType.Teacher : RunType.NetworkTablet);
            var students = args.Skip(teacher ? 3 : args.Length).Select(id => new TabletUser { User = new User { SysUserId = long.Parse(id) } }).ToArray();

            handler.ReceiveNotified += e => Print("recv", e);
            handler.ResponseNotified += e => Print("resp", e);
            handler.ResponseNotified += e =>
            {
                if ((e as TcpConnectionChangedEventArgs)?.NewValue == ConnectionState.Others)
                {
                    if (teacher)
                    {
                        handler.StartClasswork(new CourseInfo { CourseDate = DateTime.Now }, students);
                    }
                    else
                    {
                        handler.StudentLogin(long.Parse(args[3]), args[4]);
                    }
                }
            };
            handler.ReceiveNotified += e =>
            {
                var login = e as TcpAttendanceChangedEventArgs;
                var student = students.FirstOrDefault(s => login?.Cmd == TCPCMD.CMD_ATTENDANCE_LOGIN && s.User.SysUserId == login.SysUserId);
                if (student != null)
                {
                    student.NetCode = login.NetworkCode;
                    student.InAttendance = true;
                    handler.Lock("Eyes on the teacher", new[] { student });
                }
            };

            handler.Connect(args[1], int.Parse(args[2]));
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private static void Print(string kind, TcpEventArgs e)
        {
            Console.WriteLine("{0} {1} {2}", kind, e.GetType().Name, JsonConvert.SerializeObject(e));
        }
    }
}
