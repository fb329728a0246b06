/*
 * Wraps the network library behind one handler that works in two directions. Outgoing requests
 * become group/action messages that Talk pushes onto ActionEventHub.Hub. Callbacks from the
 * library become TcpEventArgs raised on ReceiveNotified or ResponseNotified. The role constructor
 * sets both managers' type and adds this handler to the hub, so it has to run before Connect.
 * Connect hands the library a certification callback: the first certification reports
 * ConnectionState.Others, later ones report a recovery, and failure, retry exhaustion or
 * disconnection report ConnectionState.Closed.
 */
using System;
using System.Runtime.CompilerServices;

using IsCommonTcp.Delegate;

using IsCommonData.Const;
using IsCommonData.Const.FileManager;
using IsCommonData.Model;
using IsCommonData.Setting;

using DalneVex;
using DalneVex.TCAT;
using DalneVex.TCAT.Data;
using DalneVex.TCAT.Data.JsonData;
using DalneVex.TCAT.Net;

namespace IsCommonTcp.ActionHandlers
{
    public sealed partial class ActionHandler : ActionHandlerBase, IActionMessenger
    {
        #region Constuter

        /// <summary>
        /// Group name given to ActionHandlerBase; both constructors end up passing it, because the
        /// role constructor chains to the first one.
        /// </summary>
        private const string ACTIONHANDLE_GROUPNAME = "main";
        public ActionHandler(LogUtil log)
            : base(ACTIONHANDLE_GROUPNAME)
        {
            Log = log;
        }

        /// <summary>
        /// Starts the library in the program's role (RunType.Teacher or RunType.NetworkTablet):
        /// creates the command and network managers and adds this handler to the hub.
        /// </summary>
        public ActionHandler(LogUtil log, RunType runType)
            : this(log)
        {
            // The role is copied into both managers before either Manager property is read, so it
            // is already set at that first read. The network manager gets the same numeric value
            // cast to its own CommandType enum.
            Commands.CommandManager.ManagerType = runType;
            Managers.NetworkManager.ManagerType = (DalneVex.TCAT.Commands.CommandType)runType;
            // The values are thrown away; these reads are kept only for what the getters do.
            _ = Commands.CommandManager.Manager;
            _ = Managers.NetworkManager.Manager;
            ActionEventHub.Hub.AddHandler(this);
        }

        #endregion

        #region Property
        private LogUtil _log;
        internal LogUtil Log
        {
            get => _log;
            set => _log = value;
        }

        #endregion

        #region Receive Event
        public event TcpEventHandler ReceiveNotified
        {
            add => m_receiveev += value;
            remove => m_receiveev -= value;
        }

        /// <summary>
        /// The invocation list starts with an empty anonymous delegate that no caller holds and so
        /// none can remove. m_receiveev is therefore never null, and ReceiveRaiseEvent invokes it
        /// without a null check even after every outside subscriber has left.
        /// </summary>
        private event TcpEventHandler m_receiveev = new TcpEventHandler(delegate { });
        public void ReceiveRaiseEvent(EventArgs.TcpEventArgs args)
        {
            m_receiveev(args);
        }
        #endregion

        #region Response Event
        public event TcpEventHandler ResponseNotified
        {
            add => m_responseev += value;
            remove => m_responseev -= value;
        }

        /// <summary>
        /// Starts with an empty delegate for the same reason as m_receiveev, so ResponseRaiseEvent
        /// needs no null check.
        /// </summary>
        private event TcpEventHandler m_responseev = new TcpEventHandler(delegate { });
        public void ResponseRaiseEvent(EventArgs.TcpEventArgs args)
        {
            m_responseev(args);
        }
        #endregion

        public void Connect(string address, int port)
        {
            System.Diagnostics.Trace.TraceInformation("***** ActionHandler::Connect({0}:{1}).", address, port);
            Log.Info(9, GetType().Name, "Connect", "info", "ADDR[{0}] PORT[{1}]", address, port);
            // The payload is address, port and then the ConnectionCertCompleted callback as the
            // third element, all on the "net" group.
            Talk("net", "Connect", this, new object[] { address, port, new EventHandler(ConnectionCertCompleted) });
        }

        public void Close()
        {
            System.Diagnostics.Trace.TraceInformation("***** ActionHandler::Close().");
            Log.Info(9, GetType().Name, "Close", "info", string.Empty);
            Talk("net", "Close", this);
        }

        /// <summary>
        /// When the sender is a NetworkClient, this handler swaps itself out for
        /// ConnectionCertRecovered. Only the first completion therefore reports
        /// ConnectionState.Others with both flags false, and later completions raise
        /// TcpConnectionRecoveredEventArgs instead. If the sender is not a NetworkClient, no swap
        /// happens and the subscription stays as it was.
        /// </summary>
        private void ConnectionCertCompleted(object sender, System.EventArgs e)
        {
            System.Diagnostics.Trace.TraceInformation("ActionHandler::ConnectionCertCompleted().");
            Log.Info(9, GetType().Name, "ConnectionCertCompleted", "info", string.Empty);
            NetworkClient self = sender as NetworkClient;
            if (self != null)
            {
                self.ConnectionCertCompleted -= ConnectionCertCompleted;
                self.ConnectionCertCompleted += ConnectionCertRecovered;
            }
            this.ResponseRaiseEvent(new EventArgs.TcpConnectionChangedEventArgs(ConnectionState.Others, false, false));
        }

        private void ConnectionCertRecovered(object sender, System.EventArgs e)
        {
            System.Diagnostics.Trace.TraceInformation("ActionHandler::ConnectionCertRecovered().");
            Log.Info(9, GetType().Name, "ConnectionCertRecovered", "info", string.Empty);
            this.ResponseRaiseEvent(new EventArgs.TcpConnectionRecoveredEventArgs());
        }

        /// <summary>
        /// Detaches both certification handlers, so neither runs again whichever one was attached.
        /// Then it raises Closed with both flags true, the same pair RetryCountOver raises.
        /// </summary>
        public void ConnectFailure(object sender, System.EventArgs e)
        {
            NetworkClient self = sender as NetworkClient;
            if (self != null)
            {
                self.ConnectionCertCompleted -= ConnectionCertCompleted;
                self.ConnectionCertCompleted -= ConnectionCertRecovered;
            }

            // The trace uses the full Exception text when there is one and otherwise falls back to
            // Message; the log entry always uses Message.
            var args = e as ErrorEventArgs;
            if (args.Exception != null)
                System.Diagnostics.Trace.TraceError("ActionHandler::ConnectFailure(), ERR[{0}].", args.Exception.ToString());
            else
                System.Diagnostics.Trace.TraceError("ActionHandler::ConnectFailure(), ERR[{0}].", args.Message);

            Log.Error(1, GetType().Name, "ConnectFailure", "error", "ERR[{0}]", args.Message);

            this.ResponseRaiseEvent(new EventArgs.TcpConnectionChangedEventArgs(ConnectionState.Closed, true, true));
        }

        /// <summary>
        /// Both branches raise Closed with the third flag false. The second flag is args.HasError
        /// when e is an ErrorEventArgs and false otherwise, so a plain System.EventArgs gives
        /// Closed, false, false.
        /// </summary>
        public void Disconnected(object sender, System.EventArgs e)
        {
            ErrorEventArgs args = e as ErrorEventArgs;
            if (args != null)
            {
                if (args.HasError)
                {
                    System.Diagnostics.Trace.TraceError("ActionHandler::Disconnected(), ERR[{0}].", args.Message);
                    Log.Error(1, GetType().Name, "Disconnected", "error", "ERR[{0}]", args.Message);
                }
                else
                {
                    System.Diagnostics.Trace.TraceInformation("ActionHandler::Disconnected().");
                    Log.Info(9, GetType().Name, "Disconnected", "info", string.Empty);
                }

                this.ResponseRaiseEvent(new EventArgs.TcpConnectionChangedEventArgs(ConnectionState.Closed, args.HasError, false));
            }
            else
            {
                System.Diagnostics.Trace.TraceInformation("ActionHandler::Disconnected().");
                Log.Info(9, GetType().Name, "Disconnected", "info", string.Empty);

                this.ResponseRaiseEvent(new EventArgs.TcpConnectionChangedEventArgs(ConnectionState.Closed, false, false));
            }
        }

        /// <summary>
        /// Reports the same Closed, true, true as ConnectFailure, but leaves the certification
        /// handlers attached.
        /// </summary>
        public void RetryCountOver(object sender, System.EventArgs e)
        {
            System.Diagnostics.Trace.TraceError("ActionHandler::RetryCountOver().");
            Log.Error(1, GetType().Name, "RetryCountOver", "error", string.Empty);

            this.ResponseRaiseEvent(new EventArgs.TcpConnectionChangedEventArgs(ConnectionState.Closed, true, true));
        }

        /// <summary>
        /// Every outgoing request in this class ends here. The rewritten caller includes the type
        /// name, so a call from Connect is pushed with caller "ActionHandler.Connect". data stays
        /// null for requests with no payload, such as Close.
        /// </summary>
        public void Talk(string group, string action, object owner, object[] data = null, [CallerMemberName] string caller = "")
        {
            caller = GetType().Name + "." + caller;
            System.Diagnostics.Trace.TraceInformation("ActionHandler::Talk() GROUP[{0}] ACTION[{1}] CALLER[{2}].", group, action, caller);
            Log.Debug(7, GetType().Name, "Talk", "send", "GROUP[{0}] ACTION[{1}] CALLER[{2}]", group, action, caller);
            ActionEventHub.Hub.Push(new ActionEventArgs(group, action, owner, data), caller);
        }
    }
}
