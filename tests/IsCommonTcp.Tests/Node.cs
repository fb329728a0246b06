using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Newtonsoft.Json;

using DalneVex;
using DalneVex.TCAT.Data;
using IsCommonData.Model;
using IsCommonTcp.ActionHandlers;
using IsCommonTcp.EventArgs;

namespace IsCommonTcp.Tests
{
    /// <summary>
    /// A program in an AppDomain of its own: it starts an ActionHandler with its role, runs what
    /// the test hands it, and records the events and the Trace lines that the handler raises.
    /// </summary>
    public class Node : MarshalByRefObject
    {
        #region Field

        private readonly List<KeyValuePair<string, TcpEventArgs>> m_events = new List<KeyValuePair<string, TcpEventArgs>>();
        private readonly List<string> m_traces = new List<string>();

        #endregion

        #region Property

        public ActionHandler Handler { get; private set; }

        /// <summary>
        /// The teacher's students, updated by the login events as a program would.
        /// </summary>
        public TabletUser[] Students { get; private set; }

        #endregion

        #region Method

        /// <summary>
        /// The listener is added before the handler is built, so trace lines from its construction
        /// on are recorded.
        /// </summary>
        public void Start(RunType role, long[] students)
        {
            Trace.Listeners.Add(new Listener(this));
            // Each id becomes a user, for example 7 with UserId "u7".
            Students = students.Select(id => new TabletUser { User = new User { SysUserId = id, UserId = "u" + id } }).ToArray();
            Handler = new ActionHandler(new LogUtil(), role);
            Handler.ReceiveNotified += e => Record("recv", e);
            Handler.ResponseNotified += e => Record("resp", e);
        }

        /// <summary>
        /// Runs an action in this domain (a lambda that captures nothing crosses domains; what it
        /// needs comes as the argument).
        /// </summary>
        public void Run(Action<Node, object> action, object argument = null)
        {
            action(this, argument);
        }

        /// <summary>
        /// The first recorded event of a kind ("recv", "resp") and type (and Cmd, when not 0),
        /// taken from the record, as JSON; null when none comes in time.
        /// </summary>
        public string Wait(string kind, string type, uint cmd = 0, int seconds = 10)
        {
            // The deadline is fixed here, so wake-ups for events that don't match do not extend
            // the wait.
            var end = DateTime.Now.AddSeconds(seconds);
            lock (m_events)
            {
                while (true)
                {
                    // Cmd is read by reflection because not every event type has it.
                    // uint.Equals(object) matches only a boxed uint of the same value, so a
                    // missing Cmd matches only when cmd is 0.
                    var found = m_events.FirstOrDefault(e => e.Key == kind && e.Value.GetType().Name == type && (cmd == 0 || cmd.Equals(e.Value.GetType().GetProperty("Cmd")?.GetValue(e.Value))));
                    if (found.Value != null)
                    {
                        // A taken event is removed, so it is never returned twice and the next
                        // Wait finds a later one.
                        m_events.Remove(found);
                        // A string crosses the domain boundary by value.
                        return JsonConvert.SerializeObject(found.Value);
                    }
                    var left = end - DateTime.Now;
                    // Monitor.Wait releases the lock so Record can add events. It returns false on
                    // timeout.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(m_events, left))
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Whether a Trace line that holds the text is written in time.
        /// </summary>
        public bool Traced(string text, int seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            lock (m_traces)
            {
                // Trace lines are never removed, so a line written before this call also counts.
                while (!m_traces.Any(t => t.Contains(text)))
                {
                    var left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(m_traces, left))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// A null lease keeps the proxy alive for as long as the test runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        private void Record(string kind, TcpEventArgs e)
        {
            var login = e as TcpAttendanceChangedEventArgs;
            // Only attendance events for a known student update it; all events are recorded either
            // way.
            var student = Students.FirstOrDefault(s => login != null && s.User.SysUserId == login.SysUserId);
            if (student != null)
            {
                student.NetCode = login.NetworkCode;
                // Any attendance command other than login clears InAttendance.
                student.InAttendance = login.Cmd == IsCommonTcp.Const.TCPCMD.CMD_ATTENDANCE_LOGIN;
            }
            lock (m_events)
            {
                m_events.Add(new KeyValuePair<string, TcpEventArgs>(kind, e));
                // Every waiter wakes and checks its own filter again.
                Monitor.PulseAll(m_events);
            }
        }

        #endregion

        private class Listener : TraceListener
        {
            private readonly Node m_node;

            public Listener(Node node)
            {
                m_node = node;
            }

            public override void Write(string message)
            {
                // Each piece is stored as its own line, so text split across several Write calls
                // never matches.
                WriteLine(message);
            }

            public override void WriteLine(string message)
            {
                lock (m_node.m_traces)
                {
                    m_node.m_traces.Add(message);
                    Monitor.PulseAll(m_node.m_traces);
                }
            }
        }
    }
}
