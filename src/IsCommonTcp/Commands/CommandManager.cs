/*
 * Acts as the single command hub for this side of the TCP link: it builds one handler per command
 * area, registers each with the CommandManagerBase it derives from, and subscribes to
 * NetworkCore.CommandReceived so incoming commands reach them. The handlers get this instance in
 * their constructors and use it to address students and to push events. Outgoing internal events
 * go through Talk to ActionEventHub. ManagerType must be set before the first read of Manager,
 * because that read creates the instance and copies the value into RunMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IsCommonData.Const;
using IsCommonData.Model;
using IsCommonTcp.ActionHandlers;
using IsCommonTcp.Managers;
using DalneVex.TCAT;
using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;
using DalneVex.TCAT.Net;

using IsCommandCode = IsCommonTcp.Const.IsCommandCode;
using System.Windows.Threading;
using System.Windows;
using System.Runtime.CompilerServices;

namespace IsCommonTcp.Commands
{
    internal class CommandManager : CommandManagerBase
    {
        /// <summary>
        /// Lazily created by the Manager getter and never reset, so every caller shares one
        /// instance.
        /// </summary>
        private static CommandManager m_manager;

        private InternalClassworkCommandHandler m_classworkcommandhandler;
        private InternalAttendanceCommandHandler m_attendancecommandhandler;
        private InternalBatteryRadioCommandHandler m_batteryradiocommandhandler;
        private InternalManagementCommandHandler m_managementcommandhandler;
        private InternalMessageCommandHandler m_messagecommandhandler;
        private InternalApplicationCommandHandler m_applicationcommandhandler;
        private InternalDesktopCommandHandler m_desktopcommandhandler;
        private InternalDigitalNoteControlCommandHandler m_digitalnotecontrolcommandhandler;
        private FileManagerCommandHandler m_filemanagercommandhandler;
        /// <summary>
        /// Built and registered like the other handlers, but also kept for the public Application
        /// property.
        /// </summary>
        private ApplicationHandler m_application;

        public static CommandManager Manager
        {
            // On a static accessor, Synchronized locks on the type. Two threads racing on first
            // access therefore cannot build two managers or register two handlers with the hub.
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (m_manager == null)
                {
                    m_manager = new CommandManager();
                    // Copied once, at creation. Setting ManagerType after the first access does
                    // not change RunMode on the existing instance.
                    m_manager.RunMode = ManagerType;
                    ActionEventHub.Hub.AddHandler(m_manager);
                }
                return m_manager;
            }
        }

        public static RunType ManagerType
        {
            get;
            set;
        }

        /// <summary>
        /// Short alias that goes through Manager, so it has the same lazy creation and locking.
        /// </summary>
        public static CommandManager I
        {
            get
            {
                return Manager;
            }
        }

        private NetworkManager Network
        {
            get
            {
                return NetworkManager.Manager;
            }
        }

        /// <summary>
        /// Reads the WPF Application.Current, so it can only be used while a WPF application object
        /// exists.
        /// </summary>
        protected Dispatcher Dispatcher
        {
            get
            {
                return System.Windows.Application.Current.Dispatcher;
            }
        }

        public void BindingToEvent()
        {
            // Adds another subscription on top of the one the constructor adds. Each subscription
            // produces one OnCommandReceived call per received command.
            NetworkCore.CommandReceived += new EventHandler(OnCommandReceived);
        }

        public void ReleaseToEvent()
        {
            // Event removal matches by target and method. A fresh delegate therefore removes one
            // earlier subscription, such as the one the constructor made.
            NetworkCore.CommandReceived -= new EventHandler(OnCommandReceived);
        }

        /// <summary>
        /// 장비잠금 여부 - 현재 안쓰임
        /// </summary>
        public override bool IsDeviceLock
        {
            get;
            protected set;
        }

        /// <summary>
        /// 수강생 정보 - 현재 안쓰임
        /// </summary>
        /// <param name="netCode"></param>
        /// <returns></returns>
        public override IStudentNetInfo GetStudentInfoByNetCode(byte netCode)
        {
            return null;
        }

        /// <summary>
        /// 수강생 정보 - 현재 안쓰임
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override IStudentNetInfo GetStudentInfoById(long id)
        {
            return null;
        }

        /// <summary>
        /// 수강생 네트워크 코드 - 현재 안쓰임
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override byte GetStudentNetCode(long id)
        {
            // Zero is also the value that GetSelectedStudentNetCode and
            // GetAttendanceStudentNetCode treat as "no network code" and skip.
            return 0;
        }

        /// <summary>
        /// 수강생 네트워크 코드 - 현재 안쓰임
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public override byte[] GetStudentNetCode(long[] ids)
        {
            return null;
        }

        /// <summary>
        /// 내 네트워크 코드
        /// </summary>
        public override byte MyNetCode
        {
            get
            {
                return NetworkManager.Manager.NetworkCode;
            }
            protected set
            {
                NetworkManager.Manager.NetworkCode = value;
            }
        }

        /// <summary>
        /// 수강생 중 선택한 사람의 네트워크 코드 반환
        /// </summary>
        /// <param name="students"></param>
        /// <returns></returns>
        public byte[] GetSelectedStudentNetCode(TabletUser[] students)
        {
            // A null input gives null, the same result as finding no usable student.
            if (students == null) return null;

            // The first pass only decides the mode. If at least one non-null student is both
            // selected and in attendance, only selected students are sent to. Otherwise every
            // attending student is.
            bool anyselected = false;
            foreach (var student in students)
            {
                if (student != null && student.IsSelected && student.InAttendance)
                {
                    anyselected = true;
                    break;
                }
            }

            List<byte> allList = new List<byte>();
            foreach (var student in students)
            {
                if (student == null) continue;
                // A student must be in attendance and have a nonzero code. Example: A selected,
                // attending, code 3; B attending, code 5; C selected, absent, code 7. Here
                // anyselected is true and the result is [3]. If A's code were 0, anyselected would
                // still be true and the result would be null.
                if (!student.InAttendance || student.NetCode == 0) continue;

                if (anyselected)
                {
                    if (!student.IsSelected) continue;
                }

                allList.Add(student.NetCode);
            }

            // An empty result comes back as null, not as an empty array.
            if (allList.Count() == 0) return null;
            return allList.ToArray();
        }

        /// <summary>
        /// 수강생 중 출결로그인을 한 사람의 네트워크 코드 반환
        /// </summary>
        /// <param name="students"></param>
        /// <returns></returns>
        public byte[] GetAttendanceStudentNetCode(TabletUser[] students)
        {
            if (students == null) return null;

            List<byte> allList = new List<byte>();
            foreach (var student in students)
            {
                if (student == null) continue;
                if (!student.InAttendance || student.NetCode == 0) continue;

                allList.Add(student.NetCode);
            }

            if (allList.Count() == 0) return null;
            return allList.ToArray();
        }

        /// <summary>
        /// 응용프로그램 실행 핸들러
        /// </summary>
        public ApplicationHandler Application
        {
            get
            {
                return m_application;
            }
        }

        /// <summary>
        /// 명령 관리자 생성자
        /// </summary>
        public CommandManager()
        {
            // Runs first, so the group code and the command code adjustment are in place before
            // any handler is created or registered.
            GroupCode = 1;

            // 명령코드를 재조정 한다.
            IsCommandCode.CoodinateCommandCode();

            // 각 명령핸들러를 생성한다.
            m_classworkcommandhandler = new InternalClassworkCommandHandler(this);
            m_attendancecommandhandler = new InternalAttendanceCommandHandler(this);
            m_batteryradiocommandhandler = new InternalBatteryRadioCommandHandler(this);
            m_managementcommandhandler = new InternalManagementCommandHandler(this);
            m_messagecommandhandler = new InternalMessageCommandHandler(this);
            m_applicationcommandhandler = new InternalApplicationCommandHandler(this);
            m_desktopcommandhandler = new InternalDesktopCommandHandler(this);
            m_digitalnotecontrolcommandhandler = new InternalDigitalNoteControlCommandHandler(this);
            m_filemanagercommandhandler = new FileManagerCommandHandler(this);
            m_application = new ApplicationHandler(this);

            // 각 명령핸들러를 등록한다.
            AddCommandHandler(m_classworkcommandhandler);
            AddCommandHandler(m_attendancecommandhandler);
            AddCommandHandler(m_batteryradiocommandhandler);
            AddCommandHandler(m_managementcommandhandler);
            AddCommandHandler(m_messagecommandhandler);
            AddCommandHandler(m_applicationcommandhandler);
            AddCommandHandler(m_desktopcommandhandler);
            AddCommandHandler(m_digitalnotecontrolcommandhandler);
            AddCommandHandler(m_filemanagercommandhandler);
            AddCommandHandler(m_application);

            // 명령수신 핸들러를 등록한다.
            NetworkCore.CommandReceived += new EventHandler(OnCommandReceived);
        }

        /// <summary>
        /// 내부이벤트 발생 
        /// </summary>
        /// <param name="group"></param>
        /// <param name="action"></param>
        /// <param name="owner"></param>
        /// <param name="data"></param>
        /// <param name="caller"></param>
        public override void Talk(string group, string action, object owner, object[] data, [CallerMemberName]string caller = "")
        {
            // Prefixes the caller with the runtime type name. A call from method Foo is logged as
            // "CommandManager.Foo", or as the subclass name if one is used.
            caller = GetType().Name + "." + caller;
            ActionEventHub.Hub.Push(new ActionEventArgs(group, action, owner, data), caller);
        }

        /// <summary>
        /// 수신메시지가 있을 때 발생 - 기본 동작이외에 특별히 하는 것은 없음
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnCommandReceived(object sender, System.EventArgs e)
        {
            base.OnCommandReceived(sender, e);
        }
    }
}
