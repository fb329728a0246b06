namespace IsCommonTcp.Commands
{
    using System.Collections.Generic;
    using System.Reflection;
    using DalneVex.TCAT.Commands;
    using DalneVex.TCAT.Commands.Headers;
    using DalneVex.TCAT.Data;
    using IsCommonData.Model;
    using IsCommonData.Setting;

    /// <summary>
    /// application コマンドハンドラー クラスです。
    /// </summary>
    internal class InternalApplicationCommandHandler : TcpCommandHandler
    {
        #region constants

        /// <summary>
        /// Log tag passed to every Debug and Error call in this handler, so its lines can be picked
        /// out of the shared log.
        /// </summary>
        public const string PREFIX = "APP_";

        #endregion

        #region constructors

        /// <summary>
        /// InternalApplicationCommandHandler クラスのインスタンスを生成します。
        /// </summary>
        /// <param name="manager">オーナー マネージャ。</param>
        public InternalApplicationCommandHandler(CommandManagerBase manager)
            : base(manager)
        {
            this.Debug(CommandLevel.Line, PREFIX, 0, BEGIN, "InternalApplicationCommandHandler");

            // ネットワーク上の受信ポート。
            Target = 0x09000000u;
        }


        #endregion

        #region methods

        /// <summary>外部アプリケーションの実行を要求を実行します。</summary>
        /// <param name="info">アプリケーション設定情報を表します。</param>
        public void ExecuteApplication(ApplicationSetting info, TabletUser[] students = null)
        {
            // Only a server sends this; in any other run mode the call does nothing.
            if (RunMode == RunType.Server)
            {
                // One serial per call, so the BEGIN and END log lines of the same call share it
                // and can be paired.
                var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
                this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);

                // 送信するコマンドの内容を設定する。
                var hVer1 = CreateHeader1(CommandType.Notify | (CommandType)RunMode, CommandCode.GetValue(MethodInfo.GetCurrentMethod().Name),
                    RunType.Client, CommandDataType.JSON, true);
                // The launch goes to attending students, while the quiz preparation, start and
                // stop calls target selected students.
                hVer1.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                // 送信するコマンドを作って送信する。
                var keyValues = new List<KeyValuePair<string, object>>();
                // These short keys are the wire format. ExecuteApplicationProc reads only "ex",
                // "wp" and "wa", so renaming any of those breaks the receiver.
                keyValues.Add(Command.KV("ex", info.Execute));
                keyValues.Add(Command.KV("wp", info.Path));
                keyValues.Add(Command.KV("ip", info.Path_iOS));
                keyValues.Add(Command.KV("ap", info.Path_Android));
                keyValues.Add(Command.KV("wa", info.CommandLine));
                keyValues.Add(Command.KV("ia", info.CommandLine_iOS));
                keyValues.Add(Command.KV("aa", info.CommandLine_Android));
                var cmd = new Command(this, hVer1, keyValues.ToArray());
                this.Send(cmd, -1, false);
                this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>[テクニカル・スピード問題]：要素番号 v のドリルを用意させる。</summary>
        public void SpeedQuizPreparationV2(int id, TabletUser[] students = null)
        {
            // Unlike the other quiz commands, this is sent as a Request. Clients answer with
            // SendDefaultResponse, and SpeedQuizPreparationV2Proc reports each answer on the
            // server.
            if (RunMode == RunType.Server)
            {
                var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
                this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);

                // 送信するコマンドの内容を設定する。
                var hVer1 = CreateHeader1(CommandType.Request | (CommandType)RunMode, CommandCode.GetValue(MethodInfo.GetCurrentMethod().Name),
                    RunType.Client, CommandDataType.JSON, true);
                hVer1.AddUsers(CommandManager.Manager.GetSelectedStudentNetCode(students));

                // 送信するコマンドを作って送信する。
                var data = CommandHandlerBase.SingleJsonN("v", id);
                var cmd = new Command(this, hVer1, data);
                this.Send(cmd, -1, false);
                this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>[テクニカル・スピード問題]：要素番号 v のドリルのノック開始。</summary>
        public void SpeedQuizStartV2(int id, TabletUser[] students = null)
        {
            if (RunMode == RunType.Server)
            {
                var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
                this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);

                // 送信するコマンドの内容を設定する。
                var hVer1 = CreateHeader1(CommandType.Notify | (CommandType)RunMode, CommandCode.GetValue(MethodInfo.GetCurrentMethod().Name),
                    RunType.Client, CommandDataType.JSON, true);
                hVer1.AddUsers(CommandManager.Manager.GetSelectedStudentNetCode(students));

                // 送信するコマンドを作って送信する。
                var data = CommandHandlerBase.SingleJsonN("v", id);
                var cmd = new Command(this, hVer1, data);
                this.Send(cmd, -1, false);
                this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>[テクニカル・スピード問題]：ノック停止。</summary>
        /// <param name="bQuizFinished">問題をすべて解き終えたかどうか。</param>
        public void SpeedQuizStopV2(bool bQuizFinished, TabletUser[] students = null)
        {
            if (RunMode == RunType.Server)
            {
                var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
                this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);

                // 送信するコマンドの内容を設定する。
                var hVer1 = CreateHeader1(CommandType.Notify | (CommandType)RunMode, CommandCode.GetValue(MethodInfo.GetCurrentMethod().Name),
                    RunType.Client, CommandDataType.JSON, true);
                hVer1.AddUsers(CommandManager.Manager.GetSelectedStudentNetCode(students));

                // 送信するコマンドを作って送信する。
                var data = CommandHandlerBase.SingleJsonN("v", BooleanToInt(bQuizFinished));
                var cmd = new Command(this, hVer1, data);
                this.Send(cmd, -1, false);
                this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>[テクニカル・スピード問題]：ブザー(要素番号 v が正解？)</summary>
        public void SpeedQuizBuzzV2(int id)
        {
            // The buzz runs the other way: a client sends it to the server. That is why no
            // recipient list is added and the target is RunType.Server.
            if (RunMode == RunType.Client)
            {
                var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
                this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);

                // 送信するコマンドの内容を設定する。
                var hVer1 = CreateHeader1(CommandType.Notify | (CommandType)RunMode, CommandCode.GetValue(MethodInfo.GetCurrentMethod().Name),
                    RunType.Server, CommandDataType.JSON, true);

                // 送信するコマンドを作って送信する。
                var data = CommandHandlerBase.SingleJsonN("v", id);
                var cmd = new Command(this, hVer1, data);
                this.Send(cmd, -1, false);
                this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>[テクニカル・スピード問題]：要素番号 v が正解したことを全員に通知。</summary>
        public void SpeedQuizAnswerV2(int id, bool bQuizAnswerRights, TabletUser[] students = null)
        {
            if (RunMode == RunType.Server)
            {
                var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
                this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);

                // 送信するコマンドの内容を設定する。
                var hVer1 = CreateHeader1(CommandType.Notify | (CommandType)RunMode, CommandCode.GetValue(MethodInfo.GetCurrentMethod().Name),
                    RunType.Client, CommandDataType.JSON, true);
                // The correct answer is announced to every attending student, not only to the
                // selected ones.
                hVer1.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                // 送信するコマンドを作って送信する。
                var keyValues = new List<KeyValuePair<string, object>>();
                // "id" and "q" must match the keys read in SpeedQuizAnswerV2Proc.
                keyValues.Add(Command.KV("id", id));
                keyValues.Add(Command.KV("q", BooleanToInt(bQuizAnswerRights)));
                var cmd = new Command(this, hVer1, keyValues.ToArray());
                this.Send(cmd, -1, false);
                this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
            }
        }



        #endregion

        #region event handlers

        /// <summary>外部アプリケーションの実行を受信した時のロジックを実装します。</summary>
        /// <param name="sender">送信者を指定します。</param>
        /// <param name="e">ICommandEventArgs を渡します。</param>
        protected virtual void ExecuteApplicationProc(object sender, ICommandEventArgs e)
        {
            if (RunMode == RunType.Client)
            {
                var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
                this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);
                var ex = false;
                var wp = string.Empty;
                var wa = string.Empty;
                // A missing or wrongly typed value throws inside this block. The catch then logs
                // and returns without setting e.Handled.
                try
                {
                    // The (bool) cast throws unless "ex" is a boxed bool. The "as string" reads
                    // below yield null instead of throwing when the value is not a string.
                    ex = (bool)e.GetJsonValue()["ex"];
                    wp = e.GetJsonValue()["wp"] as string;
                    wa = e.GetJsonValue()["wa"] as string;
                }
                catch (System.Exception)
                { // 正常にデータを取り出せなかったので何もしない。

                    this.Error((int)LogCommon.Error, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
                    return;
                }
                // Normalises a null argument string to empty, so listeners of
                // ExecuteApplicationReceived never get null for wa.
                if (string.IsNullOrEmpty(wa))
                {
                   wa = string.Empty ;
                }

                // With no path nothing is raised, but the command is still marked handled below.
                if (!string.IsNullOrEmpty(wp))
                {
                    this.Talk("main", "ExecuteApplicationReceived", this, new object[] { wp, wa, ex }, MethodInfo.GetCurrentMethod().Name);
                }

                e.Handled = true;
                this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>[テクニカル・スピード問題]：要素番号 v のドリルを用意させる。</summary>
        public void SpeedQuizPreparationV2Proc(object sender, ICommandEventArgs e)
        {
            // The serial and BEGIN log sit outside the run mode check, so every mode logs this
            // handler.
            var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
            this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);

            if (RunMode == RunType.Client)
            {
                // JSON integers arrive boxed as Int64. Unboxing straight to int would throw
                // InvalidCastException, so it unboxes to long and then narrows. In an unchecked
                // context, values outside the int range wrap.
                var id = (int)(System.Int64)e.GetJsonValue()["v"];
                // The acknowledgement goes out before listeners run, so the server receives it
                // whatever the listener does.
                this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
                this.Talk("main", "SpeedQuizPreparationV2Received", this, new object[] { id }, MethodInfo.GetCurrentMethod().Name);
                e.Handled = true;
            }
            else if (RunMode == RunType.Server)
            {
                // The server only reacts to client responses to its Request. This early return
                // skips the END log and leaves e.Handled unset.
                if (!e.IsResponse)
                {
                    return;
                }
                // The hard cast throws for a non-Ver1 header. NetworkCode identifies which client
                // responded.
                var hVer1 = (CommandHeaderVer1)e.Header;
                this.Talk("main", "SpeedQuizPreparationV2Responsed", this, new object[] { hVer1.NetworkCode },
                    MethodInfo.GetCurrentMethod().Name);
                e.Handled = true;
            }

            this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>[テクニカル・スピード問題]：要素番号 v のドリルのノック開始。</summary>
        public void SpeedQuizStartV2Proc(object sender, ICommandEventArgs e)
        {
            if (RunMode == RunType.Client)
            {
                var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
                this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);
                var id = (int)(System.Int64)e.GetJsonValue()["v"];
                this.Talk("main", "SpeedQuizStartV2Received", this, new object[] { id }, MethodInfo.GetCurrentMethod().Name);
                e.Handled = true;
                this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>[テクニカル・スピード問題]：ノック停止。</summary>
        public void SpeedQuizStopV2Proc(object sender, ICommandEventArgs e)
        {
            if (RunMode == RunType.Client)
            {
                var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
                this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);
                // Reverses the BooleanToInt encoding used by SpeedQuizStopV2.
                var bQuizFinished = IntToBoolean((int)(System.Int64)e.GetJsonValue()["v"]);
                this.Talk("main", "SpeedQuizStopV2Received", this, new object[] { bQuizFinished }, MethodInfo.GetCurrentMethod().Name);
                e.Handled = true;
                this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>[テクニカル・スピード問題]：ブザー(要素番号 v が正解？)</summary>
        public void SpeedQuizBuzzV2Proc(object sender, ICommandEventArgs e)
        {
            if (RunMode == RunType.Server)
            {
                var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
                this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);
                // The hard cast throws for a non-Ver1 header. NetworkCode tells the listener which
                // client buzzed.
                var hVer1 = (CommandHeaderVer1)e.Header;
                var id = (int)(System.Int64)e.GetJsonValue()["v"];
                this.Talk("main", "SpeedQuizBuzzV2Received", this, new object[] { hVer1.NetworkCode, id }, MethodInfo.GetCurrentMethod().Name);
                e.Handled = true;
                this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>[テクニカル・スピード問題]：要素番号 v が正解したことを全員に通知。</summary>
        public void SpeedQuizAnswerV2Proc(object sender, ICommandEventArgs e)
        {
            if (RunMode == RunType.Client)
            {
                var serial = CommandHandlerBase.GetSerialNo(MethodInfo.GetCurrentMethod().Name);
                this.Debug(CommandLevel.Method, PREFIX, serial, BEGIN, MethodInfo.GetCurrentMethod().Name);
                // Each value is unboxed from Int64 before narrowing, as in
                // SpeedQuizPreparationV2Proc.
                var id = (int)(System.Int64)e.GetJsonValue()["id"];
                var quizAnswerRights = IntToBoolean((int)(System.Int64)e.GetJsonValue()["q"]);
                this.Talk("main", "SpeedQuizAnswerV2Received", this, new object[] { id, quizAnswerRights }, MethodInfo.GetCurrentMethod().Name);
                e.Handled = true;
                this.Debug(CommandLevel.Method, PREFIX, serial, END, MethodInfo.GetCurrentMethod().Name);
            }
        }




        #endregion
    }
}
