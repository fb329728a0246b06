/*
 * Defines the log interface that the library writes through and a default implementation that
 * turns every call into one line for Trace. The four methods differ only in the kind label they
 * print.
 */
using System.Diagnostics;

namespace DalneVex
{
    /// <summary>
    /// A program's log: what the library writes goes to Trace.
    /// </summary>
    public interface ILog
    {
        void Info(int level, string className, string method, string tag, string format, params object[] args);

        void Debug(int level, string className, string method, string tag, string format, params object[] args);

        void Warning(int level, string className, string method, string tag, string format, params object[] args);

        void Error(int level, string className, string method, string tag, string format, params object[] args);
    }

    /// <summary>
    /// The log that a program hands to ActionHandler; it writes to Trace.
    /// </summary>
    public class LogUtil : ILog
    {
        #region Method

        /// <summary>
        /// Gives a null log a LogUtil.
        /// </summary>
        public static void NullCheck(ref ILog log)
        {
            // Callers pass their log field by reference, so a missing log is replaced in place and
            // later calls need no null check.
            if (log == null)
            {
                log = new LogUtil();
            }
        }

        public void Info(int level, string className, string method, string tag, string format, params object[] args)
        {
            Write("INFO", level, className, method, tag, format, args);
        }

        public void Debug(int level, string className, string method, string tag, string format, params object[] args)
        {
            Write("DEBUG", level, className, method, tag, format, args);
        }

        public void Warning(int level, string className, string method, string tag, string format, params object[] args)
        {
            Write("WARNING", level, className, method, tag, format, args);
        }

        public void Error(int level, string className, string method, string tag, string format, params object[] args)
        {
            Write("ERROR", level, className, method, tag, format, args);
        }

        private static void Write(string kind, int level, string className, string method, string tag, string format, object[] args)
        {
            // With no arguments the format is used as it is, so braces in a plain message are not
            // parsed. With arguments, string.Format applies them: format "x={0}" with 5 gives
            // "x=5".
            var message = (args == null || args.Length == 0) ? format : string.Format(format, args);
            // The level is only printed and never used as a filter. For example, Info(3, "A", "B",
            // "T", "x={0}", 5) writes "[INFO:3] A::B() T x=5".
            Trace.WriteLine(string.Format("[{0}:{1}] {2}::{3}() {4} {5}", kind, level, className, method, tag, message));
        }

        #endregion
    }
}
