using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace DalneVex.TCAT.Message
{
    /// <summary>
    /// The action hub: one worker thread calls, for each action in turn, the public method that the
    /// action names on the handlers of its group.
    /// </summary>
    public abstract class ActionEventHubBase
    {
        #region Field

        private readonly BlockingCollection<KeyValuePair<ActionEventArgs, string>> m_queue = new BlockingCollection<KeyValuePair<ActionEventArgs, string>>();
        private readonly List<ActionHandlerBase> m_handlers = new List<ActionHandlerBase>();

        #endregion

        #region Method

        /// <summary>
        /// Starts the worker thread.
        /// </summary>
        public void Start()
        {
            new Thread(Run) { IsBackground = true, Name = GetType().Name }.Start();
        }

        public void AddHandler(ActionHandlerBase handler)
        {
            lock (m_handlers)
            {
                m_handlers.Add(handler);
            }
        }

        /// <summary>
        /// Queues an action; caller names who talked it (for the log).
        /// </summary>
        public void Push(ActionEventArgs args, string caller)
        {
            m_queue.Add(new KeyValuePair<ActionEventArgs, string>(args, caller));
        }

        private void Run()
        {
            foreach (var item in m_queue.GetConsumingEnumerable())
            {
                ActionHandlerBase[] handlers;
                lock (m_handlers)
                {
                    handlers = m_handlers.Where(h => item.Key.Group == null || item.Key.Group == h.GroupName).ToArray();
                }
                foreach (var receiver in handlers.SelectMany(h => h.Receivers))
                {
                    Invoke(receiver, item.Key, item.Value);
                }
            }
        }

        /// <summary>
        /// Calls the receiver's public method named by the action whose parameters fit the data.
        /// </summary>
        private static void Invoke(object receiver, ActionEventArgs args, string caller)
        {
            var data = args.Data ?? new object[0];
            var method = receiver.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == args.Action && Fits(m.GetParameters(), data));
            if (method == null)
            {
                return;
            }

            try
            {
                var parameters = method.GetParameters();
                method.Invoke(receiver, data.Select((value, i) => (value is byte && parameters[i].ParameterType == typeof(short)) ? (object)(short)(byte)value : value).ToArray());
            }
            catch (Exception ex)
            {
                Trace.TraceError("ActionEventHubBase::Invoke() ACTION[{0}.{1}] CALLER[{2}] ERR[{3}].", receiver.GetType().Name, args.Action, caller, (ex.InnerException ?? ex).ToString());
            }
        }

        /// <summary>
        /// The data fit when their count is the parameters' and each value is of its parameter's type
        /// (null fits a reference type, a byte fits a short).
        /// </summary>
        private static bool Fits(ParameterInfo[] parameters, object[] data)
        {
            if (parameters.Length != data.Length)
            {
                return false;
            }
            for (int i = 0; i < data.Length; i++)
            {
                var type = parameters[i].ParameterType;
                if (data[i] == null)
                {
                    if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                    {
                        return false;
                    }
                }
                else if (!type.IsInstanceOfType(data[i]) && !(data[i] is byte && type == typeof(short)))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
