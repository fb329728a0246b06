/*
 * Sends file, digital-note and distribution-history commands between a leader side and execution
 * sides, and handles the matching incoming commands. Each sender builds a header named after the
 * calling method, packs a payload as BSON or as key/value or dictionary parameters, and passes a
 * Command to Send. The receiver methods carry the same name plus "Proc". They parse the payload
 * back, raise ReceivedTalk on "main" and reply. When a reply to a file or note transfer comes
 * back, the Proc method's response branch raises CompletedTalk with the transfer mode and a
 * success flag; the senders also raise it, with false, when serialization fails.
 */
using IsCommonData.Const;
using IsCommonData.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;
using FileManager = IsCommonData.Const.FileManager;

namespace IsCommonTcp.Commands {
    internal class FileManagerCommandHandler : TcpCommandHandlerBase {

        /// <summary>
        /// Keys of the BSON root object. "file" holds the nested transfer-file object written by
        /// WriteTcpTransFile, and "transmode" holds the mode as an int.
        /// </summary>
        private static class BsonKey {

            public const string File = "file";
            public const string TransMode = "transmode";
        }
        /// <summary>
        /// Keys inside the nested "file" object. WriteTcpTransFile and ReadTcpTransFile must use
        /// the same set, since the reader rejects an object that lacks any of them.
        /// </summary>
        private const string KeyTransFileName = "tf_filename";
        private const string KeyTransFileType = "tf_filetype";
        private const string KeyTransFileData = "tf_filedata";
        private const string KeyTransFileSavedRun = "tf_savedrun";
        private const string KeyTransFileDistributionDirectoryPath = "tf_distdirpath";

        /// <summary>
        /// Wire codes for TcpTransFile.FileType. The writer maps each Type to one of these codes
        /// and the reader maps it back; 0 stands for any type not listed and reads back as a null
        /// Type.
        /// </summary>
        private const int FileType_Unknown = 0;
        private const int FileType_FileInfo = 1;
        private const int FileType_Command = 2;
        private const int FileType_Material = 3;

        /// <summary>
        /// Keys for the distribution history array. The root key names the array and the others
        /// name fields of each element; the three try-save keys are optional on read.
        /// </summary>
        private const string KeyDistFileHistRoot = "dfh_root";
        private const string KeyDistFileHistFileName = "dfh_filename";
        private const string KeyDistFileHistDistPath = "dfh_distpath";
        private const string KeyDistFileHistDistDate = "dfh_distdate";
        private const string KeyDistFileHistTrySave = "dfh_trysave";
        private const string KeyDistFileHistTrySaveCount = "dfh_trysavecount";
        private const string KeyDistFileHistTrySaveInterval = "dfh_trysaveinterval";

        public FileManagerCommandHandler(CommandManagerBase manager)
            : base(manager, 67108864u) {
        }

        /// <summary>
        /// Sends a file to the opposite role. Recovery mode is handed to FileTransferRecovery, so
        /// the header carries that method's name and the receiver dispatches to
        /// FileTransferRecoveryProc instead of FileTransferProc.
        /// </summary>
        public void FileTransfer(TcpTransFile file, FileManager.TcpTransMode transMode, IEnumerable<TabletUser> targets) {
            if (FileManager.TcpTransMode.Recovery == transMode) {
                this.FileTransferRecovery(file, transMode, targets);
                return;
            }

            RunType target;
            // A leader sends to execution and execution sends to the leader. Any other run mode
            // returns without sending anything or raising CompletedTalk.
            if (RunType.Leader == this.RunMode) {
                target = RunType.Execution;
            }
            else if (RunType.Execution == this.RunMode) {
                target = RunType.Leader;
            }
            else {
                return;
            }

            // The command type joins the request flag with this side's run mode. The header name
            // is "FileTransfer", which the receiver pairs with FileTransferProc.
            var header = base.CreateHeader(CommandType.Request | (CommandType)this.RunMode, target, CommandDataType.JSON
                , false, targets
                , MethodBase.GetCurrentMethod().Name);

            using (var ms = new MemoryStream()) {
                using (var bw = new BsonWriter(ms)) {
                    try {
                        // Payload shape: { file: { tf_filename, tf_filetype, tf_filedata,
                        // tf_savedrun, tf_distdirpath }, transmode: int }.
                        bw.WriteStartObject();
                        WriteTcpTransFile(bw, file);

                        bw.WritePropertyName(BsonKey.TransMode);
                        bw.WriteValue((int)transMode);

                        bw.WriteEndObject();
                    }
                    catch (Exception err) {
                        Trace.TraceError(err.ToString());
                        // On a serialization failure nothing is sent. Listeners instead get
                        // CompletedTalk with the mode and false under "FileTransferProc", the same
                        // name and argument shape as a failed reply.
                        base.CompletedTalk("main", this
                        , new object[] { transMode, false }
                        , MethodBase.GetCurrentMethod().Name + "Proc");
                        return;
                    }
                }
                // The buffer is copied only after the BsonWriter block has ended, so the writer is
                // finished with the stream; MemoryStream.ToArray also works on a closed stream.
                base.Send(new Command(this, header, ms.ToArray())
                , -1, false);
            }
        }

        /// <summary>
        /// Uses the same payload and target rules as FileTransfer. Only the header name differs,
        /// and that routes the command to FileTransferRecoveryProc.
        /// </summary>
        public void FileTransferRecovery(TcpTransFile file, FileManager.TcpTransMode transMode, IEnumerable<TabletUser> targets) {

            RunType target;
            if (RunType.Leader == this.RunMode) {
                target = RunType.Execution;
            }
            else if (RunType.Execution == this.RunMode) {
                target = RunType.Leader;
            }
            else {
                return;
            }

            var header = base.CreateHeader(CommandType.Request | (CommandType)this.RunMode, target, CommandDataType.JSON
                , false, targets
                , MethodBase.GetCurrentMethod().Name);

            using (var ms = new MemoryStream()) {
                using (var bw = new BsonWriter(ms)) {
                    try {
                        bw.WriteStartObject();
                        WriteTcpTransFile(bw, file);

                        bw.WritePropertyName(BsonKey.TransMode);
                        bw.WriteValue((int)transMode);

                        bw.WriteEndObject();

                    }
                    catch (Exception err) {
                        Trace.TraceError(err.ToString());
                        // A failure is reported as "FileTransferRecoveryProc" with the mode that
                        // was passed in.
                        base.CompletedTalk("main", this
                        , new object[] { transMode, false }
                        , MethodBase.GetCurrentMethod().Name + "Proc");
                        return;
                    }
                }
                base.Send(new Command(this, header, ms.ToArray())
                , -1, false);
            }
        }

        /// <summary>
        /// Tells execution sides to run files given by virtual path. Unlike the other senders, the
        /// header is built with an explicit command code, and its users come from the manager's
        /// attendance lookup over targets rather than from a targets parameter.
        /// </summary>
        public void RunManagedFiles(IEnumerable<String> virtualPaths, IEnumerable<TabletUser> targets) {

            var header = CommandHandlerBase.CreateHeader1(CommandType.Notify | (CommandType)this.RunMode
                , CommandCode.GetValue("RunManagedFiles")
                , RunType.Execution
                , CommandDataType.OpeNotePage
                , false);
            header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(targets.ToArray()));

            // Paths are keyed by their position; for example ["a.pdf", "b.pdf"] becomes {0:
            // "a.pdf", 1: "b.pdf"}.
            var parameters = virtualPaths.Select((path, i) => new KeyValuePair<int, string>(i, path)).ToDictionary(n => n.Key, n => n.Value);

            base.Send(new Command(this, header, (IDictionary)parameters), -1, false);
        }

        /// <summary>
        /// Sends a note file to execution sides with only the "file" object. No transmode is
        /// written, and DigitalNoteTransferProc does not read one.
        /// </summary>
        public void DigitalNoteTransfer(TcpTransFile file, IEnumerable<TabletUser> targets) {

            var header = base.CreateHeader(CommandType.Request | (CommandType)this.RunMode, RunType.Execution, CommandDataType.JSON
                , false, targets
                , MethodBase.GetCurrentMethod().Name);

            using (var ms = new MemoryStream()) {
                using (var bw = new BsonWriter(ms)) {
                    try {

                        bw.WriteStartObject();
                        WriteTcpTransFile(bw, file);
                        bw.WriteEndObject();
                    }
                    catch (Exception err) {
                        Trace.TraceError(err.ToString());
                        // A serialization failure is reported as a Regular-mode failure under
                        // "DigitalNoteTransferProc".
                        base.CompletedTalk("main", this
                            , new object[] { FileManager.TcpTransMode.Regular, false }
                            , MethodBase.GetCurrentMethod().Name + "Proc");
                        return;
                    }
                }
                base.Send(new Command(this, header, ms.ToArray())
                , -1, false);
            }
        }

        /// <summary>
        /// Asks execution sides to recover notes. "po" carries the saved-pages-only flag that
        /// DigitalNoteRecoveryProc reads.
        /// </summary>
        public void DigitalNoteRecovery(IEnumerable<TabletUser> targets, bool enableSavedNotePageOnly) {

            var header = base.CreateHeader(CommandType.Notify | (CommandType)this.RunMode, RunType.Execution, CommandDataType.OpeNotePage, false, targets
                , MethodBase.GetCurrentMethod().Name);

            var parameters = new List<KeyValuePair<string, object>>();
            parameters.Add(Command.KV("po", enableSavedNotePageOnly));
            base.Send(new Command(this, header, parameters.ToArray()), -1, false);
        }

        /// <summary>
        /// Sends distribution histories as a BSON array under dfh_root. A serialization failure is
        /// only traced: no CompletedTalk is raised and nothing is sent.
        /// </summary>
        public void DistributionFileRecovery(IEnumerable<DistributionFileHistory> files, IEnumerable<TabletUser> targets) {
            var header = base.CreateHeader(CommandType.Notify | (CommandType)this.RunMode, RunType.Execution, CommandDataType.JSON
                , false, targets
                , MethodBase.GetCurrentMethod().Name);

            using (var ms = new MemoryStream()) {
                using (var bw = new BsonWriter(ms)) {
                    try {
                        bw.WriteStartObject();
                        WriteDistributionFileHistories(bw, files);
                        bw.WriteEndObject();
                    }
                    catch (Exception err) {
                        Trace.TraceError(err.ToString());
                        return;
                    }
                }
                this.Send(new Command(this, header, ms.ToArray())
                    , -1, false);
            }
        }

        /// <summary>
        /// Sends the same payload as DigitalNoteRecovery. Only the header name differs, and that
        /// routes the command to DigitalNoteSaveProc.
        /// </summary>
        public void DigitalNoteSave(IEnumerable<TabletUser> targets, bool enableSavedNotePageOnly) {

            var header = base.CreateHeader(CommandType.Notify | (CommandType)this.RunMode, RunType.Execution, CommandDataType.OpeNotePage, false, targets
                , MethodBase.GetCurrentMethod().Name);

            var parameters = new List<KeyValuePair<string, object>>();
            parameters.Add(Command.KV("po", enableSavedNotePageOnly));
            base.Send(new Command(this, header, parameters.ToArray()), -1, false);
        }

        /// <summary>
        /// Writes the nested "file" object. Every key is always written, because ReadTcpTransFile
        /// returns false when any of them is missing.
        /// </summary>
        private void WriteTcpTransFile(BsonWriter bw, TcpTransFile f) {
            bw.WritePropertyName(BsonKey.File);
            bw.WriteStartObject();
            {
                bw.WritePropertyName(KeyTransFileName);
                bw.WriteValue(f.FileName);

                bw.WritePropertyName(KeyTransFileType);
                // Only exact type matches count, so a subclass of a listed type is written as
                // unknown.
                if (typeof(FileInfo) == f.FileType) {
                    bw.WriteValue(FileType_FileInfo);
                }
                else if (typeof(ProcessCommand) == f.FileType) {
                    bw.WriteValue(FileType_Command);
                }
                else if (typeof(TeachingMaterial) == f.FileType) {
                    bw.WriteValue(FileType_Material);
                }
                else {
                    bw.WriteValue(FileType_Unknown);
                }

                bw.WritePropertyName(KeyTransFileData);
                bw.WriteValue(f.FileData);

                bw.WritePropertyName(KeyTransFileSavedRun);
                // Stored as 1 or 0 rather than as a bool; the reader treats only 1 as true.
                bw.WriteValue(f.SavedRun ? 1 : 0);

                bw.WritePropertyName(KeyTransFileDistributionDirectoryPath);
                bw.WriteValue(f.DistributionDirectoryPath);
            }
            bw.WriteEndObject();
        }

        /// <summary>
        /// Rebuilds a TcpTransFile from the parsed payload. It returns false and leaves f null if
        /// "file" is absent, if it is not a JObject, or if any of the five keys is missing. A key
        /// that is present but holds a null value yields a null or default field rather than a
        /// failure.
        /// </summary>
        private bool ReadTcpTransFile(Hashtable data, out TcpTransFile f) {
            f = null;
            if (false == data.ContainsKey(BsonKey.File)) {
                return false;
            }

            var file = data[BsonKey.File] as JObject;
            if (null == file) {
                return false;
            }

            JToken jt = null;
            if (false == file.TryGetValue(KeyTransFileName, out jt)) {
                return false;
            }
            var fname = jt.Value<string>();

            if (false == file.TryGetValue(KeyTransFileType, out jt)) {
                return false;
            }
            Type type = null;

            // A null token reads as unknown. An unknown or unlisted code leaves type null; for
            // example, 0 and 7 both give FileType == null.
            int fileType = jt.Value<int?>() ?? FileType_Unknown;
            switch (fileType) {
                case FileType_FileInfo:
                    type = typeof(FileInfo);
                    break;
                case FileType_Command:
                    type = typeof(ProcessCommand);
                    break;
                case FileType_Material:
                    type = typeof(TeachingMaterial);
                    break;
            }

            if (false == file.TryGetValue(KeyTransFileData, out jt)) {
                return false;
            }
            var fileData = jt.Value<byte[]>();

            if (false == file.TryGetValue(KeyTransFileSavedRun, out jt)) {
                return false;
            }
            int? savedRunValue = jt.Value<int?>();
            // Only exactly 1 means true; 0, 2 and null all give false.
            var saverun = (null != savedRunValue) && (1 == savedRunValue);

            string ddpath = null;
            if (false == file.TryGetValue(KeyTransFileDistributionDirectoryPath, out jt)) {
                return false;
            }
            ddpath = jt.Value<string>();

            f = new TcpTransFile() {
                FileName = fname,
                FileType = type,
                FileData = fileData,
                SavedRun = saverun,
                DistributionDirectoryPath = ddpath,
            };
            return true;
        }

        /// <summary>
        /// Writes each history as one object in the array. An empty sequence gives an empty array,
        /// which the reader accepts.
        /// </summary>
        private void WriteDistributionFileHistories(BsonWriter bw, IEnumerable<DistributionFileHistory> histries) {
            bw.WritePropertyName(KeyDistFileHistRoot);
            bw.WriteStartArray();

            foreach (var hist in histries) {
                bw.WriteStartObject();

                bw.WritePropertyName(KeyDistFileHistFileName);
                bw.WriteValue(hist.FileName);

                bw.WritePropertyName(KeyDistFileHistDistPath);
                bw.WriteValue(hist.DistributionPath);

                bw.WritePropertyName(KeyDistFileHistDistDate);
                bw.WriteValue(hist.DisributionDate);

                bw.WritePropertyName(KeyDistFileHistTrySave);
                bw.WriteValue(hist.RecoveryTrySave);

                bw.WritePropertyName(KeyDistFileHistTrySaveCount);
                bw.WriteValue(hist.TrySaveWaitCount);

                bw.WritePropertyName(KeyDistFileHistTrySaveInterval);
                bw.WriteValue(hist.TrySaveWaitInterval);

                bw.WriteEndObject();
            }

            bw.WriteEndArray();

        }

        /// <summary>
        /// Returns false only when dfh_root is absent or is not a JArray, and in that case hist is
        /// the empty sequence. Otherwise it returns true whatever the elements contain.
        /// </summary>
        private bool ReadDistributionFileHistories(Hashtable data, out IEnumerable<DistributionFileHistory> hist) {
            hist = Enumerable.Empty<DistributionFileHistory>();

            if (false == data.ContainsKey(KeyDistFileHistRoot)) {
                return false;
            }

            var arr = data[KeyDistFileHistRoot] as JArray;
            if (null == arr) {
                return false;
            }

            // Select is deferred, so elements are parsed each time the returned sequence is
            // enumerated, not here. Entries that lack a file name, path or date become null and
            // are removed by the Where below.
            hist = arr.Select(n => {
                var obj = n as JObject;

                JToken jt = null;
                string fname = null;
                if (false == obj.TryGetValue(KeyDistFileHistFileName, out jt)) {
                    return null;
                }
                fname = jt.Value<string>();

                string distpath = null;
                if (false == obj.TryGetValue(KeyDistFileHistDistPath, out jt)) {
                    return null;
                }
                distpath = jt.Value<string>();

                DateTime distdate;
                if (false == obj.TryGetValue(KeyDistFileHistDistDate, out jt)) {
                    return null;
                }
                distdate = jt.Value<DateTime>();

                // The try-save fields are optional and default to false and 0 when absent.
                bool trysave = false;
                if (obj.TryGetValue(KeyDistFileHistTrySave, out jt)) {
                    trysave = jt.Value<bool>();
                }

                int trysavecount = 0;
                if (obj.TryGetValue(KeyDistFileHistTrySaveCount, out jt)) {
                    trysavecount = jt.Value<int>();
                }

                int trysaveinterval = 0;
                if (obj.TryGetValue(KeyDistFileHistTrySaveInterval, out jt)) {
                    trysaveinterval = jt.Value<int>();
                }

                return new DistributionFileHistory() {
                    FileName = fname,
                    DistributionPath = distpath,
                    DisributionDate = distdate,
                    RecoveryTrySave = trysave,
                    TrySaveWaitCount = trysavecount,
                    TrySaveWaitInterval = trysaveinterval,
                };
            }).Where(n => null != n);

            return true;
        }

        #region Receiver side

        /// <summary>
        /// Handles both directions of FileTransfer. A reply ends the sender's conversation; a
        /// request delivers the file to listeners and is always answered.
        /// </summary>
        public void FileTransferProc(object sender, ICommandEventArgs e) {

            if (e.IsResponse) {
                var header = e.Header as CommandHeaderBase;

                // Success needs a header of the expected type, a SUCCEEDED code and no error flag;
                // anything else, including a header of another type, reports failure. The mode is
                // always Regular here, because Recovery transfers arrive at
                // FileTransferRecoveryProc.
                if ((null != header) && ((short)CommandResponse.SUCCEEDED == header.ResponseCode) && !header.HasError) {
                    this.CompletedTalk("main", this
                        , new object[] { FileManager.TcpTransMode.Regular, true }
                        , MethodBase.GetCurrentMethod().Name);
                }
                else {
                    this.CompletedTalk("main", this
                        , new object[] { FileManager.TcpTransMode.Regular, false }
                        , MethodBase.GetCurrentMethod().Name);
                }
                e.Handled = true;
                return;
            }

            // cleared becomes true only after ReceivedTalk returns, and the finally block replies
            // with it. A missing transmode, an unreadable file, or an exception thrown before that
            // point therefore still sends a response, carrying false.
            bool cleared = false;
            try {
                var data = e.GetJsonValue();
                if (false == data.ContainsKey(BsonKey.TransMode)) {
                    return;
                }
                // The mode comes from the payload, not from which Proc was called, and it is
                // passed to listeners together with the file.
                var mode = (FileManager.TcpTransMode)Convert.ToInt32(data[BsonKey.TransMode]);

                TcpTransFile transFile = null;
                if (false == this.ReadTcpTransFile(data, out transFile)) {
                    return;
                }

                this.ReceivedTalk("main", this
                    , new object[] { transFile, mode }
                    , MethodBase.GetCurrentMethod().Name);
                cleared = true;
            }
            finally {
                this.SendResponse(e, cleared);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Recovery counterpart of FileTransferProc. Here the early returns send no reply and leave
        /// e.Handled unset, and the reply is built differently on the leader and execution sides.
        /// </summary>
        public void FileTransferRecoveryProc(object sender, ICommandEventArgs e) {

            if (e.IsResponse) {
                var header = e.Header as CommandHeaderVer1;

                if (((short)CommandResponse.SUCCEEDED == header.ResponseCode) && !header.HasError) {
                    this.CompletedTalk("main", this
                        , new object[] { FileManager.TcpTransMode.Recovery, true }
                        , MethodBase.GetCurrentMethod().Name);
                }
                else {
                    this.CompletedTalk("main", this
                        , new object[] { FileManager.TcpTransMode.Recovery, false }
                        , MethodBase.GetCurrentMethod().Name);
                }

                e.Handled = true;
                return;
            }

            var requestHeader = e.Header as CommandHeaderVer1;

            var data = e.GetJsonValue();

            if (false == data.ContainsKey(BsonKey.TransMode)) {
                return;
            }
            var mode = (FileManager.TcpTransMode)Convert.ToInt32(data[BsonKey.TransMode]);

            TcpTransFile transFile = null;
            if (false == this.ReadTcpTransFile(data, out transFile)) {
                return;
            }

            this.ReceivedTalk("main", this
                , new object[] { transFile, mode }
                , MethodBase.GetCurrentMethod().Name);

            // A leader builds its own reply. The reply is addressed to the sender's run type and
            // echoes the request's UniqueId. It carries FAILED if the event has an error, and it
            // targets the requester's network code when the request came from a student. Execution
            // sides send the default SUCCEEDED response instead.
            if (RunType.Leader == this.RunMode) {

                var header = CommandHandlerBase.CreateHeader1(CommandType.Response | (CommandType)this.RunMode, e.Header.CommandCode
                    , e.GetSenderType(), CommandDataType.OpeNotePage
                    , true);
                header.UniqueId = e.UniqueID;
                header.ResponseCode = (short)(e.HasError ? CommandResponse.FAILED : CommandResponse.SUCCEEDED);

                if (e.IsStudent) {
                    header.AddUser(requestHeader.NetworkCode);
                }

                var res = new Command(this, header, string.Empty);
                base.Send(res, -1, false);
            }
            else {
                this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Passes only the string values of the received parameters to listeners; values of other
        /// types are dropped. It replies SUCCEEDED whatever the payload held.
        /// </summary>
        public void RunManagedFilesProc(object sender, ICommandEventArgs e) {
            var data = e.GetJsonValue();
            this.ReceivedTalk("main", this, new object[] { data.Values.OfType<string>().ToArray() }, MethodBase.GetCurrentMethod().Name);
            this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
        }

        /// <summary>
        /// Follows the same flow as FileTransferRecoveryProc but without a transmode. Listeners
        /// receive only the file, and replies report Regular mode.
        /// </summary>
        public void DigitalNoteTransferProc(object sender, ICommandEventArgs e) {

            if (e.IsResponse) {
                var header = e.Header as CommandHeaderVer1;

                if (((short)CommandResponse.SUCCEEDED == header.ResponseCode) && !header.HasError) {
                    this.CompletedTalk("main", this
                        , new object[] { FileManager.TcpTransMode.Regular, true }
                        , MethodBase.GetCurrentMethod().Name);
                }
                else {
                    this.CompletedTalk("main", this
                        , new object[] { FileManager.TcpTransMode.Regular, false }
                        , MethodBase.GetCurrentMethod().Name);
                }
                e.Handled = true;
                return;
            }

            var requestHeader = e.Header as CommandHeaderVer1;

            var data = e.GetJsonValue();

            TcpTransFile transFile = null;
            if (false == this.ReadTcpTransFile(data, out transFile)) {
                return;
            }

            this.ReceivedTalk("main", this
                , new object[] { transFile }
                , MethodBase.GetCurrentMethod().Name);

            if (RunType.Leader == this.RunMode) {

                var header = CommandHandlerBase.CreateHeader1(CommandType.Response | (CommandType)this.RunMode, e.Header.CommandCode
                    , e.GetSenderType(), CommandDataType.OpeNotePage
                    , true);
                header.UniqueId = e.UniqueID;
                header.ResponseCode = (short)(e.HasError ? CommandResponse.FAILED : CommandResponse.SUCCEEDED);

                if (e.IsStudent) {
                    header.AddUser(requestHeader.NetworkCode);
                }

                var res = new Command(this, header, string.Empty);
                base.Send(res, -1, false);
            }
            else {
                this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
            }
            e.Handled = true;
        }

        /// <summary>
        /// A missing or non-bool "po" throws on the unboxing cast. The exception is swallowed and
        /// the flag stays false, so the command is still delivered and answered.
        /// </summary>
        public void DigitalNoteRecoveryProc(object sender, ICommandEventArgs e) {
            bool enableSavedNotePageOnly = false;
            try {
                enableSavedNotePageOnly = (bool)e.GetJsonValue()["po"];
            }
            catch (Exception) {
            }

            this.ReceivedTalk("main", this
                , new object[] { enableSavedNotePageOnly }
                , MethodBase.GetCurrentMethod().Name);
            this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
        }

        /// <summary>
        /// If the history array cannot be found, the method returns without a reply. Listeners
        /// receive the deferred sequence, so element parsing happens when they enumerate it.
        /// </summary>
        public void DistributionFileRecoveryProc(object sender, ICommandEventArgs e) {
            var data = e.GetJsonValue();

            IEnumerable<DistributionFileHistory> hist;
            if (false == this.ReadDistributionFileHistories(data, out hist)) {
                return;
            }

            this.ReceivedTalk("main", this
                , new object[] { hist }
                , MethodBase.GetCurrentMethod().Name);

            this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
        }

        /// <summary>
        /// Handles "po" the same way as DigitalNoteRecoveryProc, delivering it under the save
        /// method's name.
        /// </summary>
        public void DigitalNoteSaveProc(object sender, ICommandEventArgs e) {
            bool enableSavedNotePageOnly = false;
            try {
                enableSavedNotePageOnly = (bool)e.GetJsonValue()["po"];
            }
            catch (Exception) {
            }

            this.ReceivedTalk("main", this
                , new object[] { enableSavedNotePageOnly }
                , MethodBase.GetCurrentMethod().Name);
            this.SendDefaultResponse(e, (short)CommandResponse.SUCCEEDED);
        }
        #endregion
    }
}
