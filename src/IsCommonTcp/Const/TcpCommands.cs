using DalneVex.TCAT.Commands;

namespace IsCommonTcp.Const
{
	// Tcp送受信コマンド定義
	public sealed class IsCommandCode
	{
		// コース情報送信
		public const uint SendCourseInfo = 36;
		// 学生情報送信
		public const uint SendStudentInfo = 37;
		// グループ情報送信
		public const uint SendGroupInfo = 38;
		// 通信マネージャの起動を開始
		public const uint StartupConnectionManager = 39;

		// 画面制御コマンド
		// 画面ロック
		public const uint Lock = 13;
		// 画面ロック解除
		public const uint UnLock = 14;
		// ウェブブラウザのロック
		public const uint WebLock = 15;
		// ウェブブラウザのロック解除
		public const uint UnWebLock = 16;
		// プリンタのロック
		public const uint PrinterLock = 17;
		// プリンタのロック解除
		public const uint UnPrinterLock = 18;

		// 動作制御コマンド
		// メッセージの送信
		public const uint SendShortMessage = 5;
		// アプリケーションの実行
		public const uint ExecuteApplication = 7;
		/// <summary>
		/// 1.33. スピードクイズ　教員→生徒　準備コマンド
		/// </summary>
		public const uint SpeedQuizPreparationV2 = 8;
		/// <summary>
		/// 1.34. スピードクイズ　教員→生徒　開始コマンド
		/// </summary>
		public const uint SpeedQuizStartV2 = 9;
		/// <summary>
		/// 1.35. スピードクイズ　教員→生徒　終了コマンド
		/// </summary>
		public const uint SpeedQuizStopV2 = 10;
		/// <summary>
		/// 1.36. スピードクイズ　生徒→教員　押下コマンド
		/// </summary>
		public const uint SpeedQuizBuzzV2 = 11;
		/// <summary>
		/// 1.37. スピードクイズ　生徒→教員　解答コマンド
		/// </summary>
		public const uint SpeedQuizAnswerV2 = 12;

		// 画面モニタリングコマンド
		// デスクトップ取得開始
		public const uint StartDesktop = 9;
		// デスクトップ取得
		public const uint SendDesktop = 10;
		// デスクトップ取得中止
		public const uint StopDesktop = 11;
		// 画面転送
		public const uint SendImage = 12;
		// 学生サムネイルの状態変化
		public const uint ChangeStudentThumbnailInfo = 13;

		// 共有デジタルノートコマンド
		// プレゼンテーションPCとなるための準備（予約）
		public const uint PreStartPresentation = 20;
		// プレゼンテーションPCとなる
		public const uint StartPresentation = 21;
		// プレゼンテーション送信
		public const uint SendPresentation = 22;
		// プレゼンテーションPCから降りる
		public const uint StopPresentation = 23;

		// 共有モードとなるための準備（予約）
		public const uint PreStartShared = 24;
		// 共有モードとなる
		public const uint StartShared = 25;
		// 共有送信
		public const uint SendShared = 26;
		// 共有モードから降りる
		public const uint StopShared = 27;

		// 比較モードとなる
		public const uint StartComparison = 28;
		// 比較モードから降りる
		public const uint StopComparison = 29;

		// 話し合いモードとなるための準備（予約）
		public const uint PreStartGroupwork = 30;
		// 話し合いモードとなる
		public const uint StartGroupwork = 31;
		// 話し合い送信
		public const uint SendGroupwork = 32;
		// 話し合いモードから降りる
		public const uint StopGroupwork = 33;

		// テンプレートページ送信
		public const uint SendTemplatePage = 34;

		// デジタルノート操作が実行されたことを通知（new）
		public const uint DigitalNoteControl = 35;

		// 未定義オブジェクト
		public const uint SendUndefObject = 36;

		// 管理の情報
		// 機器情報
		public const uint ChangeBatteryRadioInfo = 19;

		// ファイル系
		// ファイルのダウンロード
		public const uint FileTransfer = 983041;
		// ファイル送信リカバリー
		public const uint FileTransferRecovery = 983042;
		// 共有ノートファイルのダウンロード
		public const uint DigitalNoteTransfer = 983043;
		// 共有ノートファイルリカバリー要求
		public const uint DigitalNoteRecovery = 983044;
		// 配布ファイルリカバリー要求
		public const uint DistributionFileRecovery = 983045;
		// ノートページ保存許可（必ず初回に送出）
		public const uint DigitalNoteSave = 983046;
		// 管理対象ファイルを起動
		public const uint RunManagedFiles = 983047;

		/// <summary>
		/// コマンドコードを共調
		/// </summary>
		public static void CoodinateCommandCode()
		{
			// Registers each constant under a group and a name. Callers look codes up by that
			// name, for example CommandCode.GetValue("SendShortMessage"). Because the name comes
			// from nameof, renaming a constant also changes the lookup key those callers must use.
			CommandCode.Add("Course", nameof(SendCourseInfo), IsCommandCode.SendCourseInfo);
			CommandCode.Add("Course", nameof(SendStudentInfo), IsCommandCode.SendStudentInfo);
			// The value 36 is registered twice: here as SendCourseInfo in the Course group, and
			// below as SendUndefObject in the Whiteboard group. A number is therefore not unique
			// without its group.
			CommandCode.Add("Course", nameof(SendGroupInfo), IsCommandCode.SendGroupInfo);
			// StartupConnectionManager is 39, the highest of the small codes in this table.
			CommandCode.Add("Course", nameof(StartupConnectionManager), IsCommandCode.StartupConnectionManager);

			// The lock and unlock pairs are 13/14, 15/16 and 17/18, each with the lock code first.
			// The value 13 is also ChangeStudentThumbnailInfo in the Image group.
			CommandCode.Add("Management", nameof(Lock), IsCommandCode.Lock);
			CommandCode.Add("Management", nameof(UnLock), IsCommandCode.UnLock);
			CommandCode.Add("Management", nameof(WebLock), IsCommandCode.WebLock);
			CommandCode.Add("Management", nameof(UnWebLock), IsCommandCode.UnWebLock);
			CommandCode.Add("Management", nameof(PrinterLock), IsCommandCode.PrinterLock);
			CommandCode.Add("Management", nameof(UnPrinterLock), IsCommandCode.UnPrinterLock);

			// Message has a single entry, SendShortMessage = 5. InternalMessageCommandHandler
			// resolves it by this name when it builds its header.
			CommandCode.Add("Message", nameof(SendShortMessage), IsCommandCode.SendShortMessage);
			CommandCode.Add("Application", nameof(ExecuteApplication), IsCommandCode.ExecuteApplication);
			// The speed quiz V2 codes run from 8 to 12. Codes 9 to 12 are reused by StartDesktop,
			// SendDesktop, StopDesktop and SendImage in the Image group.
			CommandCode.Add("Application", nameof(SpeedQuizPreparationV2), IsCommandCode.SpeedQuizPreparationV2);
			CommandCode.Add("Application", nameof(SpeedQuizStartV2), IsCommandCode.SpeedQuizStartV2);
			CommandCode.Add("Application", nameof(SpeedQuizStopV2), IsCommandCode.SpeedQuizStopV2);
			CommandCode.Add("Application", nameof(SpeedQuizBuzzV2), IsCommandCode.SpeedQuizBuzzV2);
			CommandCode.Add("Application", nameof(SpeedQuizAnswerV2), IsCommandCode.SpeedQuizAnswerV2);

			// The Image group covers 9 to 13, and every one of these numbers also appears in the
			// Application or Management group.
			CommandCode.Add("Image", nameof(StartDesktop), IsCommandCode.StartDesktop);
			CommandCode.Add("Image", nameof(SendDesktop), IsCommandCode.SendDesktop);
			CommandCode.Add("Image", nameof(StopDesktop), IsCommandCode.StopDesktop);
			CommandCode.Add("Image", nameof(SendImage), IsCommandCode.SendImage);
			CommandCode.Add("Image", nameof(ChangeStudentThumbnailInfo), IsCommandCode.ChangeStudentThumbnailInfo);

			// DigitalNoteControl is 35. It is registered ahead of the mode commands even though
			// its number is higher than theirs.
			CommandCode.Add("Whiteboard", nameof(DigitalNoteControl), IsCommandCode.DigitalNoteControl);

			// Presentation uses four steps in order: PreStart reserves (20), Start (21), Send (22)
			// and Stop (23).
			CommandCode.Add("Whiteboard", nameof(PreStartPresentation), IsCommandCode.PreStartPresentation);
			CommandCode.Add("Whiteboard", nameof(StartPresentation), IsCommandCode.StartPresentation);
			CommandCode.Add("Whiteboard", nameof(SendPresentation), IsCommandCode.SendPresentation);
			CommandCode.Add("Whiteboard", nameof(StopPresentation), IsCommandCode.StopPresentation);

			// Shared mode follows the same four-step pattern as presentation, using 24 to 27.
			CommandCode.Add("Whiteboard", nameof(PreStartShared), IsCommandCode.PreStartShared);
			CommandCode.Add("Whiteboard", nameof(StartShared), IsCommandCode.StartShared);
			CommandCode.Add("Whiteboard", nameof(SendShared), IsCommandCode.SendShared);
			CommandCode.Add("Whiteboard", nameof(StopShared), IsCommandCode.StopShared);

			// Comparison has only Start (28) and Stop (29), with no reserve or send step.
			CommandCode.Add("Whiteboard", nameof(StartComparison), IsCommandCode.StartComparison);
			CommandCode.Add("Whiteboard", nameof(StopComparison), IsCommandCode.StopComparison);

			// Groupwork follows the four-step pattern, using 30 to 33.
			CommandCode.Add("Whiteboard", nameof(PreStartGroupwork), IsCommandCode.PreStartGroupwork);
			CommandCode.Add("Whiteboard", nameof(StartGroupwork), IsCommandCode.StartGroupwork);
			CommandCode.Add("Whiteboard", nameof(SendGroupwork), IsCommandCode.SendGroupwork);
			CommandCode.Add("Whiteboard", nameof(StopGroupwork), IsCommandCode.StopGroupwork);

			// SendTemplatePage is 34, which sits between the groupwork codes and
			// DigitalNoteControl.
			CommandCode.Add("Whiteboard", nameof(SendTemplatePage), IsCommandCode.SendTemplatePage);

			// 未定義オブジェクト
			CommandCode.Add("Whiteboard", nameof(SendUndefObject), IsCommandCode.SendUndefObject);

			// 管理・情報取得の登録
			CommandCode.Add("Management", nameof(ChangeBatteryRadioInfo), IsCommandCode.ChangeBatteryRadioInfo);

			//
			// ファイル系
			//---------------------------
			// ファイルのダウンロード
			CommandCode.Add("File", nameof(FileTransfer), IsCommandCode.FileTransfer);
			// ファイル転送リカバリー要求
			CommandCode.Add("File", nameof(FileTransferRecovery), IsCommandCode.FileTransferRecovery);
			// 共有ノートファイルのダウンロード
			CommandCode.Add("File", nameof(DigitalNoteTransfer), IsCommandCode.DigitalNoteTransfer);
			// 共有ノートファイルのダウンロードリカバリー要求
			CommandCode.Add("File", nameof(DigitalNoteRecovery), IsCommandCode.DigitalNoteRecovery);
			// 配布ファイルのダウンロードリカバリー要求
			CommandCode.Add("File", nameof(DistributionFileRecovery), IsCommandCode.DistributionFileRecovery);
			// 共有ノートの保存許可
			CommandCode.Add("File", nameof(DigitalNoteSave), IsCommandCode.DigitalNoteSave);
			// 管理対象ファイルの起動
			CommandCode.Add("File", nameof(RunManagedFiles), IsCommandCode.RunManagedFiles);
		}
	}

	/// <summary>
	/// 通信コマンド
	/// </summary>
	public class TCPCMD
	{
		/// <summary>
		/// 授業開始コマンド
		/// </summary>
		public const uint CMD_COURSE_START = 10000;
		/// <summary>
		/// 常時開始コマンド
		/// </summary>
		public const uint CMD_COURSE_ALWAYS_STARTED = 10001;
		/// <summary>
		/// 授業終了コマンド
		/// </summary>
		public const uint CMD_COURSE_CLOSE = 10002;
		/// <summary>
		/// 学生状態コマンド
		/// </summary>
		public const uint CMD_STUDENTSTATE = 10003;
		/// <summary>
		/// 出欠コマンド１代表端末でログインした時
		/// </summary>
		public const uint CMD_ATTENDANCE_LOGIN = 10004;
		/// <summary>
		/// 出欠コマンド２個人端末でログインした時
		/// </summary>
		public const uint CMD_ATTENDANCE_LOGOUT = 10005;
		/// <summary>
		/// 出欠コマンド３個人端末が切断した時
		/// </summary>
		public const uint CMD_ATTENDANCE_DISCONNECT = 10006;
		/// <summary>
		/// 電池・Wi-Fiコマンド
		/// </summary>
		public const uint CMD_BATTERY_AND_RADIO = 10007;
		/// <summary>
		/// 個別メッセージコマンド/一括メッセージコマンド
		/// </summary>
		public const uint CMD_MESSAGE = 10008;
		/// <summary>
		/// PC操作コマンド
		/// </summary>
		public const uint CMD_EXECUTEAPPLICATION = 10009;
		/// <summary>
		/// デスクトップ取得開始コマンド
		/// </summary>
		public const uint CMD_START_SENDDESKTOP = 10010;
		/// <summary>
		/// デスクトップ画像送信コマンド
		/// </summary>
		public const uint CMD_IMAGE_SENDDESKTOP = 10011;
		/// <summary>
		/// デスクトップ取得中止コマンド
		/// </summary>
		public const uint CMD_STOP_SENDDESKTOP = 10012;
		/// <summary>
		/// プレゼンテーションPCとなるための準備コマンド
		/// </summary>
		public const uint CMD_PRESTART_PRESENTATION = 10013;
		/// <summary>
		/// プレゼンテーションPCとなるコマンド
		/// </summary>
		public const uint CMD_START_PRESENTATION = 10014;
		/// <summary>
		/// プレゼンテーションPCの変更コマンド
		/// </summary>
		public const uint CMD_CHANGE_PRESENTATION = 10015;
		/// <summary>
		/// プレゼンテーション転送コマンド
		/// </summary>
		public const uint CMD_DATA_PRESENTATION = 10016;
		/// <summary>
		/// プレゼンテーションPCから降りるコマンド
		/// </summary>
		public const uint CMD_STOP_PRESENTATION = 10017;
		/// <summary>
		/// 共有モードとなるための準備コマンド
		/// </summary>
		public const uint CMD_PRESTART_SHARED = 10018;
		/// <summary>
		/// 共有モードとなるコマンド
		/// </summary>
		public const uint CMD_START_SHARED = 10019;
		/// <summary>
		/// 共有モードの変更コマンド
		/// </summary>
		public const uint CMD_CHANGE_SHARED = 10020;
		/// <summary>
		/// 共有ボード転送コマンド
		/// </summary>
		public const uint CMD_DATA_SHARED = 10021;
		/// <summary>
		/// 共有モードから降りるコマンド
		/// </summary>
		public const uint CMD_STOP_SHARED = 10022;
		/// <summary>
		/// 比較モードとなるコマンド
		/// </summary>
		public const uint CMD_START_COMPARISON = 10023;
		/// <summary>
		/// 比較モードから降りるコマンド
		/// </summary>
		public const uint CMD_STOP_COMPARISON = 10024;
		/// <summary>
		/// 話し合いモードとなるための準備コマンド
		/// </summary>
		public const uint CMD_PRESTART_GROUPWORK = 10025;
		/// <summary>
		/// 話し合いモードとなるコマンド
		/// </summary>
		public const uint CMD_START_GROUPWORK = 10026;
		/// <summary>
		/// 話し合いモードの変更コマンド
		/// </summary>
		public const uint CMD_CHANGE_GROUPWORK = 10027;
		/// <summary>
		/// 話し合い転送コマンド
		/// </summary>
		public const uint CMD_DATA_GROUPWORK = 10028;
		/// <summary>
		/// 話し合いモードから降りるコマンド
		/// </summary>
		public const uint CMD_STOP_GROUPWORK = 10029;
		/// <summary>
		/// 学生サムネイルコマンド
		/// </summary>
		public const uint CMD_STUDENT_THUMBNAIL = 10030;
		/// <summary>
		/// 画面転送コマンド
		/// </summary>
		public const uint CMD_SENDIMAGE = 10031;
		/// <summary>
		/// テンプレートページ
		/// </summary>
		public const uint CMD_SEND_TEMPLATEPAGE = 10032;
		/// <summary>
		/// 1.33. スピードクイズ　教員→生徒　準備コマンド
		/// </summary>
		public const uint CMD_SPEEDQUIZ_PREPARATION = 10033;
		/// <summary>
		/// 1.34. スピードクイズ　教員→生徒　開始コマンド
		/// </summary>
		public const uint CMD_SPEEDQUIZ_START = 10034;
		/// <summary>
		/// 1.35. スピードクイズ　教員→生徒　終了コマンド
		/// </summary>
		public const uint CMD_SPEEDQUIZ_STOP = 10035;
		/// <summary>
		/// 1.36. スピードクイズ　生徒→教員　押下コマンド
		/// </summary>
		public const uint CMD_SPEEDQUIZ_BUZZ = 10036;
		/// <summary>
		/// 1.37. スピードクイズ　生徒→教員　解答コマンド
		/// </summary>
		public const uint CMD_SPEEDQUIZ_ANSWER = 10037;
		/// <summary>
		/// 学生状態変化コマンド
		/// </summary>
		public const uint CMD_CHANGE_STUDENTSTATE = 10038;

		//
		// レスポンス系
		//---------------------------
		/// <summary>
		/// 出欠確認　個人端末ログイン成功レスポンスコマンド
		/// </summary>
		public const uint CMD_ATTENDANCE_RESPONSE_SUCCESS = 10039;
		/// <summary>
		/// 出欠確認　個人端末ログイン処理中（ダイアログ表示中）
		/// </summary>
		public const uint CMD_ATTENDANCE_RESPONSE_NONE = 10040;
		/// <summary>
		/// 出欠確認　生徒が存在しないIDを入力したレスポンスコマンド
		/// </summary>
		public const uint CMD_ATTENDANCE_RESPONSE_NOSTUDENT = 10041;
		/// <summary>
		/// 出欠確認　教員が存在しないIDを入力したレスポンスコマンド
		/// </summary>
		public const uint CMD_ATTENDANCE_RESPONSE_UNKNOWN = 10042;
		/// <summary>
		/// 出欠確認　生徒がIDを重複して入力したレスポンスコマンド
		/// </summary>
		public const uint CMD_ATTENDANCE_RESPONSE_DOUBLE = 10051;
		/// <summary>
		/// コース情報の連携
		/// </summary>
		public const uint CMD_COURSE_INFO = 10043;
		/// <summary>
		/// デジタルノートの操作が実行されたことへの通知
		/// </summary>
		public const uint CMD_DIGITALNOTE_CONTROL = 10044;
		/// <summary>
		/// 学生情報の連携
		/// </summary>
		public const uint CMD_STUDENT_INFO = 10045;
		/// <summary>
		/// グループ情報の連携
		/// </summary>
		public const uint CMD_GROUP_INFO = 10046;
		/// <summary>
		/// 未定義オブジェクト情報の連携
		/// </summary>
		public const uint CMD_SEND_UNDEF_OBJECT_INFO = 10047;
		/// <summary>
		/// 学生サムネイルの状態変化
		/// </summary>
		public const uint CMD_CHANGE_STUDENTINFO = 10048;
		/// <summary>
		/// 通信マネージャの起動を開始
		/// </summary>
		public const uint CMD_STARTUP_CONNECTION_MANAGER = 10049;
	}
}
