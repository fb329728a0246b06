using System.Collections.Concurrent;
using System.Collections.Generic;

using IsCommonData.Data;

namespace DalneVex.TCAT.Commands
{
    /// <summary>
    /// The registry of command codes: a code is its group's target (high byte) | its value.
    /// </summary>
    public static class CommandCode
    {
        #region Field

        private static readonly Dictionary<string, uint> s_targets = new Dictionary<string, uint>
        {
            { "Net", 0x00000000u },
            { "Course", 0x01000000u },
            { "Attendance", 0x02000000u },
            { "Whiteboard", 0x03000000u },
            { "File", 0x04000000u },
            { "Message", 0x05000000u },
            { "Image", (uint)TCAT_TARGET.CmdImage },
            { "Management", 0x08000000u },
            { "Application", 0x09000000u },
        };

        private static readonly ConcurrentDictionary<string, uint> s_codes = new ConcurrentDictionary<string, uint>();
        private static readonly ConcurrentDictionary<uint, string> s_names = new ConcurrentDictionary<uint, string>();

        #endregion

        #region Constructor

        /// <summary>
        /// The framework's own commands: the handshake, the live check, the course and the attendance.
        /// </summary>
        static CommandCode()
        {
            Add("Net", "ConnectionCert", 1);
            Add("Net", "LiveCheck", 2);

            Add("Course", "StartCourse", 1);
            Add("Course", "CloseCourse", 2);
            Add("Course", "StudentStatus", 3);
            Add("Course", "CourseClosed", 4);

            Add("Attendance", "StudentLogin", 1);
            Add("Attendance", "StudentManualLogin", 2);
            Add("Attendance", "StudentLogout", 3);
            Add("Attendance", "EnterStudent", 4);
            Add("Attendance", "ExitStudent", 5);
            Add("Attendance", "DiconnectedStudent", 6);
        }

        #endregion

        #region Method

        public static void Add(string group, string name, uint value)
        {
            var code = s_targets[group] | value;
            s_codes[name] = code;
            s_names[code] = name;
        }

        /// <summary>
        /// The code of a command name, as text.
        /// </summary>
        public static string GetValue(string name)
        {
            return s_codes[name].ToString();
        }

        /// <summary>
        /// The name of a code; null when none is registered.
        /// </summary>
        internal static string GetName(uint code)
        {
            string name;
            return s_names.TryGetValue(code, out name) ? name : null;
        }

        internal static uint GetTarget(string group)
        {
            return s_targets[group];
        }

        #endregion
    }
}
