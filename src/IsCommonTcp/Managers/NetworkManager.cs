/*
 * Holds one process-wide network manager built on NetworkManagerBase and tunes its socket pool
 * from a local TCP settings file. The static Manager property lazily builds the instance from
 * ManagerType, so ManagerType must be assigned before Manager is first read. Building the manager
 * registers a NetworkActionHandler with ActionEventHub, and that handler's methods route connect,
 * pool start, login and shutdown requests back to the singleton. Connection failures and exhausted
 * retries are reported outward through Talk, which pushes an ActionEventArgs onto the same hub.
 */
using IsCommonTcp.ActionHandlers;
using IsCommonData.Access;
using IsCommonData.Manager;
using IsCommonData.Setting;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using DalneVex;
using DalneVex.TCAT;
using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Net;

namespace IsCommonTcp.Managers
{
	internal class NetworkManager : NetworkManagerBase
	{
		private static NetworkManager m_manager = null;

		private ILog logger = null;

		/// <summary>
		/// 通信マネージャー
		/// </summary>
		public static NetworkManager Manager
		{
			// Synchronized serializes calls to this getter, so two threads reading it at once
			// cannot both see null and each create an instance.
			[MethodImpl(MethodImplOptions.Synchronized)]
			get
			{
				if (null == m_manager)
					CreateManager();

				return m_manager;
			}
			internal set
			{
				m_manager = value;
			}
		}

		/// <summary>
		/// 通信マネージャーの種類
		/// </summary>
		public static CommandType ManagerType { get; set; }

		/// <summary>
		/// 通信マネージャーの作成
		/// </summary>
		private static void CreateManager()
		{
			if (null == m_manager)
			{
				// The Controller type passes 1 as the port to SocketPoolConfig.Default and every
				// other type passes -1. ManagerType is read only once here, because later reads of
				// Manager find the instance already built.
				int port = ((ManagerType == CommandType.Controller) ? 1 : -1);

				var pool = SocketPoolConfig.Default(ManagerType, port);
				m_manager = new NetworkManager(pool);
			}
		}

		public ILog Log
		{
			get
			{
				// The field is passed by reference so NullCheck can assign it before it is
				// returned.
				LogUtil.NullCheck(ref logger);
				return logger;
			}
			set
			{
				logger = value;
			}
		}

		public byte NetworkCode { get; set; }

		public NetworkManager(SocketPoolConfig config)
			: base(config)
		{
			// NetWorkAction ハンドラ登録
			NetworkActionHandler handler = new NetworkActionHandler();
			// Each new NetworkManager adds another handler to the hub, and that handler acts on
			// NetworkManager.Manager, not on the instance that registered it.
			ActionEventHub.Hub.AddHandler(handler);
		}

		protected override void PoolInitialize(SocketPoolConfig config)
		{
			Trace.TraceInformation("NetworkManager::PoolInitialize() --------------");

			// 現在の作業フォルダを取得
			string wkFolder = RegistryManager.GetWorkingFolder();
			// When the registry gives null or empty, this falls back to a Data folder beside the
			// executable, whose path is the first command-line argument.
			if (string.IsNullOrEmpty(wkFolder))
				wkFolder = Path.Combine(Path.GetDirectoryName(System.Environment.GetCommandLineArgs()[0]), "Data");

			if (!Directory.Exists(wkFolder))
				Directory.CreateDirectory(wkFolder);

			PathManager pathMng = new PathManager(wkFolder);
			LocalAccess localAccess = new LocalAccess(pathMng);
			// When ReadTcpSetting returns null, default settings are used, and writing them back
			// right away leaves a settings file on disk for later runs.
			TcpSetting tcpSetting = localAccess.ReadTcpSetting() ?? new TcpSetting();

			// ローカル設定ファイルの書き込み（初回生成）
			localAccess.WriteTcpSetting(tcpSetting);

			//-------------------------------
			// コントローラー
			//-------------------------------
			if (CommandType.Controller == ManagerType)
			{
				// 常に証明書を自動承認する
				config.AutoConnectionCert = true;

				// 送信用のプール化を使用する
				config.UsedSenderPool = true;

				// ソケットプールの数
				config.SocketPoolCount = tcpSetting.SocketPoolCount;

				// ライブチェックを使用する
				config.UsedLiveCheck = tcpSetting.UsedLiveCheck;

				// ライブチェックをコネクト時に開始する
				config.LiveCheckConnectToStart = tcpSetting.LiveCheckConnectToStart;

				// ライブチェック送信間隔（秒・最低 5 秒）
				config.LiveCheckInterval = tcpSetting.LiveCheckInterval;

				// コネクション切断時のリトライ機能を使用する
				config.UsedConnectionRetry = tcpSetting.UsedConnectionRetry;

				// ライブチェックによるリトライの最大試行回数
				config.LiveCheckMaxRetryCount = tcpSetting.LiveCheckMaxRetryCount;

				// タイムアウト（秒・最低 5 秒）
				config.LiveCheckReceiveTimeout = tcpSetting.LiveCheckReceiveTimeout;

				// リトライ間隔
				config.LiveCheckRetryInterval = tcpSetting.LiveCheckRetryInterval;
			}
			//-------------------------------
			// 学習者
			//-------------------------------
			else if (CommandType.Student == ManagerType)
			{
				// 常に証明書を自動承認する
				config.AutoConnectionCert = true;

				// 送信用のプール化を使用する
				config.UsedSenderPool = true;

				// ソケットプールの数
				config.SocketPoolCount = tcpSetting.SocketPoolCount;

				// ライブチェックを使用する
				config.UsedLiveCheck = tcpSetting.UsedLiveCheck;

				// ライブチェックをコネクト時に開始する
				config.LiveCheckConnectToStart = tcpSetting.LiveCheckConnectToStart;

				// ライブチェック送信間隔（秒・最低 5 秒）
				config.LiveCheckInterval = tcpSetting.LiveCheckInterval;

				// コネクション切断時のリトライ機能を使用する
				config.UsedConnectionRetry = tcpSetting.UsedConnectionRetry;

				// ライブチェックによるリトライの最大試行回数
				config.LiveCheckMaxRetryCount = tcpSetting.LiveCheckMaxRetryCount;

				// タイムアウト（秒・最低 5 秒）
				config.LiveCheckReceiveTimeout = tcpSetting.LiveCheckReceiveTimeout;

				// リトライ間隔
				config.LiveCheckRetryInterval = tcpSetting.LiveCheckRetryInterval;
			}

			// 設定の確認
			Trace.TraceInformation("  - UsedSenderPool[{0}]", config.UsedSenderPool);
			// Only the Controller and Student branches above change config; for any other
			// ManagerType these lines log the values config already had.
			Trace.TraceInformation("  - SocketPoolCount[{0}]", config.SocketPoolCount);
			Trace.TraceInformation("  - UsedLiveCheck[{0}]", config.UsedLiveCheck);
			Trace.TraceInformation("  - LiveCheckConnectToStart[{0}]", config.LiveCheckConnectToStart);
			Trace.TraceInformation("  - LiveCheckInterval[{0}]", config.LiveCheckInterval);
			Trace.TraceInformation("  - UsedConnectionRetry[{0}]", config.UsedConnectionRetry);
			Trace.TraceInformation("  - LiveCheckMaxRetryCount[{0}]", config.LiveCheckMaxRetryCount);
			Trace.TraceInformation("  - LiveCheckReceiveTimeout[{0}]", config.LiveCheckReceiveTimeout);
			Trace.TraceInformation("  - LiveCheckRetryInterval[{0}]", config.LiveCheckRetryInterval);

			Trace.TraceInformation("NetworkManager::PoolInitialize() END ----------");
		}

		protected override void OnConnectFailure(object sender, System.EventArgs e)
		{
			Trace.TraceError("NetworkManager::OnConnectFailure().");

			// Group is null, and the sender and original arguments are packed into the data array.
			// The caller name is passed explicitly, so Talk records
			// NetworkManager.OnConnectFailure.
			Talk(null, "ConnectFailure", this, new object[] { sender, e }, nameof(OnConnectFailure));
		}

		protected override void OnRetryCountOver(object sender, System.EventArgs e)
		{
			Trace.TraceError("NetworkManager::OnRetryCountOver().");

			Talk(null, "RetryCountOver", this, new object[] { sender, e }, nameof(OnRetryCountOver));
		}

		public override void Talk(string group, string action, object owner, object[] data, [CallerMemberName] string caller = "")
		{
			// For example, a call from OnRetryCountOver yields NetworkManager.OnRetryCountOver;
			// GetType() gives the runtime type's name, so a subclass would report its own name.
			caller = this.GetType().Name + "." + caller;

			Trace.TraceInformation("NetworkManager::Talk() GROUP[{0}] ACTION[{1}] CALLER[{2}].",
										group, action, caller);

			// イベント通知
			ActionEventHub.Hub.Push(new ActionEventArgs(group, action, owner, data), caller);
		}

		internal class NetworkActionHandler : ActionHandlerBase
		{
			private const string ACTIONHANDLE_GROUPNAME = "net";

			public NetworkActionHandler()
				: base(ACTIONHANDLE_GROUPNAME)
			{ }

			/// <summary>
			/// Each method here goes through the static Manager property, so the first call may
			/// create the singleton.
			/// </summary>
			public void Connect(string address, int port, System.Delegate handler = null)
			{
				NetworkManager.Manager.Connect(address, port, handler);
			}

			public void StartPool()
			{
				NetworkManager.Manager.StartPool();
			}

			public void Close()
			{
				NetworkManager.Manager.Close();
			}

			public void LoginSuccessNetworkAction(byte netCode, short groupCode)
			{
				// Keeps the codes from a successful login on the singleton; groupCode goes to
				// PoolGroupCode on the base class.
				NetworkManager.Manager.NetworkCode = netCode;
				NetworkManager.Manager.PoolGroupCode = groupCode;
			}

			/// <summary>
			/// Both graceful shutdown actions end in the same Close call as the plain Close action.
			/// </summary>
			public void ControllerGracefulShutdown()
			{
				NetworkManager.Manager.Close();
			}

			public void StudentGracefulShutdown()
			{
				NetworkManager.Manager.Close();
			}
		}
	}
}
