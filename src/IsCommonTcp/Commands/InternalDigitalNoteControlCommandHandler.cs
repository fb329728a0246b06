/*
 * Builds and sends digital-note commands over the TCP command layer, and turns the matching
 * incoming commands into notifications for the application. Each sender takes a serial number,
 * logs BEGIN, looks up its identifier through CommandCode.GetValue, creates a version-1 header,
 * attaches recipient net codes, wraps the payload in a Command, sends it and logs END. Most
 * senders act only when RunMode is SERVER and pass RunType.LOCAL, while a few run on clients or in
 * either mode. Action lists travel as one command, and each image object travels as its own BSON
 * blob command. The *Proc handlers read the payload and forward it through Talk to "main".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalneVex.TCAT;
using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;
using IsCommonData.Model;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System.Windows.Controls;

using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using IsCommonData.Utility;
using System.Windows.Ink;

namespace IsCommonTcp.Commands
{
    /// <summary>
    /// Declares no instance fields, so apart from the Target set in the constructor, each method
    /// works only from RunMode, its arguments and CommandManager.Manager. The handler does not
    /// enforce the PreStart, Start, Send, Stop order that the method names suggest, so callers must
    /// keep that order themselves.
    /// </summary>
    internal class InternalDigitalNoteControlCommandHandler : TcpCommandHandler
    {

        /// <summary>
        /// Tag passed as the prefix argument to every Debug and Error call in this class.
        /// </summary>
        public const string PREFIX = "DTN_";

        //コンストラクタ
        public InternalDigitalNoteControlCommandHandler(CommandManagerBase manager) : base(manager)
        {
            // Uses a fixed serial number of 0 here, unlike the per-command logs below, which draw
            // theirs from GetSerialNo.
            this.Debug(CommandLevel.Line, PREFIX, 0, "BEGIN", "InternalDigitalNoteControlCommandHandler");
            // Sets the Target inherited from TcpCommandHandler. Nothing else in this class changes
            // it afterwards.
            this.Target = 0x03000000u;
        }

        /// <summary>
        /// Sends a digital-note control value to the attending students' clients. In any RunMode
        /// other than SERVER the call does nothing at all, not even logging. students may be null,
        /// and the recipient list is then whatever GetAttendanceStudentNetCode returns for null.
        /// </summary>
        public void DigitalNoteControl(int type, TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {
                // One serial number tags both the BEGIN and the END debug lines, so the two lines
                // of a single send can be paired in the log.
                int no = GetSerialNo("DigitalNoteControl");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "DigitalNoteControl");

                string Identifier = CommandCode.GetValue("DigitalNoteControl");
                // The command type ORs the current RunMode byte with the CLIENT bit. The third
                // argument is RunType.LOCAL, the opposite of the sending side, as in every
                // server-only sender in this class.
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);

                //解説対象の生徒
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                // The payload is the single key "v" holding type. DigitalNoteControlProc reads the
                // same key back, so renaming it on one side breaks the other.
                var values = new List<KeyValuePair<string, Object>> {
                    Command.KV("v", type),
                };

                var command = new Command(this, header, values.ToArray());

                // Every Send call in this class passes -1 and false as the remaining arguments.
                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "DigitalNoteControl");
            }
        }

        /// <summary>
        /// Announces which user is about to present. The payload always carries the keys n, s and
        /// fn, so PreStartPresentationProc finds all three. Example: a user with NetCode 5 but no
        /// User record sends n = 5, s = 0 and fn = "". A null user sends n = 0, s = 0 and fn = "".
        /// </summary>
        public void PreStartPresentation(TabletUser user, TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {
                int no = GetSerialNo("PreStartPresentation");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "PreStartPresentation");

                string Identifier = CommandCode.GetValue("PreStartPresentation");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);

                //解説対象の生徒
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));
                // The null-conditional makes n fall back to 0 when user is null. The check below
                // then decides s and fn separately.
                var values = new List<KeyValuePair<string, Object>> {
                    Command.KV("n", user?.NetCode ?? 0),
                };
                // s and fn need both user and user.User. Otherwise they get the placeholders 0 and
                // an empty string instead of being omitted.
                if (user != null && user.User != null)
                {
                    values.Add(Command.KV("s", user.User.SysUserId));
                    values.Add(Command.KV("fn", user.User.FullName));
                }
                else
                {
                    values.Add(Command.KV("s", 0));
                    values.Add(Command.KV("fn", string.Empty));
                }

                var command = new Command(this, header, values.ToArray());

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "PreStartPresentation");
            }
        }

        /// <summary>
        /// Signals the start of a presentation to the recipients. StartPresentationProc forwards it
        /// without reading any data.
        /// </summary>
        public void StartPresentation(TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {
                int no = GetSerialNo("StartPresentation");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StartPresentation");

                string Identifier = CommandCode.GetValue("StartPresentation");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);

                //解説対象の生徒
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                // An empty string is the whole payload; the identifier alone tells the receiver
                // what happened.
                var command = new Command(this, header, string.Empty);

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StartPresentation");
            }
        }

        /// <summary>
        /// Pushes presentation content in two phases: first the whole action list as one command,
        /// then one SendImage command per image object. infos must be a non-null
        /// DigitalNoteActionInfoList, because it is cast directly at each use and any other type
        /// throws InvalidCastException.
        /// </summary>
        public void SendPresentation(object infos, TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {
                // The list command is skipped when Infos is null or empty. The image phase below
                // has its own check, so a list that holds only images still sends them.
                if (((DigitalNoteActionInfoList)infos).Infos != null && 0 < ((DigitalNoteActionInfoList)infos).Infos.Count())
                {
                    //常設ページ(基本図形なし)
                    int no = GetSerialNo("SendPresentation");
                    this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendPresentation");

                    string Identifier = CommandCode.GetValue("SendPresentation");
                    CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);

                    //解説対象の生徒
                    header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                    // The list object itself is the Command payload. SendPresentationProc reads it
                    // back with GetJsonValue<DigitalNoteActionInfoList>.
                    var command = new Command(this, header, ((DigitalNoteActionInfoList)infos));

                    this.Send(command, -1, false);
                    this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendPresentation");
                }

                // Image objects go out separately, each as its own PARAM_STR_BLOB command rather
                // than inside the list command.
                if (((DigitalNoteActionInfoList)infos).ObjectInfos != null && 0 < ((DigitalNoteActionInfoList)infos).ObjectInfos.Count())
                {
                    //日本語入力対応(InkCanvas->そのため暫くは画像対応)
                    foreach (DigitalNoteObjectActionInfo info in ((DigitalNoteActionInfoList)infos).ObjectInfos)
                    {
                        // Only entries whose Object equals 1 are sent by this loop; every other
                        // entry is skipped here.
                        if (info.Object != 1)
                        {
                            continue;
                        }
                        {
                            // Each image gets its own serial number, header and command. In the
                            // encoding branch a failure is caught per image, so the loop continues
                            // with the next entry.
                            int no = GetSerialNo("SendImage");
                            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendImage");

                            string Identifier = CommandCode.GetValue("SendImage");
                            // PARAM_STR_BLOB is used because the payload built below is raw BSON
                            // bytes, not a parameter string.
                            CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR_BLOB, true);
                            header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));
                            // A null or string Target needs no encoding. It is written straight
                            // into "i", so the receiver gets null or the string where image bytes
                            // would otherwise be.
                            if (info.Target == null || typeof(String) == info.Target.GetType())
                            {
                                MemoryStream ms = new MemoryStream();
                                // Disposing BsonWriter at the end of this block also closes ms.
                                // MemoryStream.ToArray still returns the buffer after the stream
                                // is closed, so the later read works.
                                using (var bsonWriter = new BsonWriter(ms))
                                {
                                    // This field layout is shared by every image payload in this
                                    // class: t, o, ix, g (Id), lk, x, y, w, h, op, ag, then i for
                                    // the content. Only the values of t and ix differ between the
                                    // senders, while o is always 1 and lk is always false.
                                    bsonWriter.WriteStartObject();
                                    bsonWriter.WritePropertyName("t");
                                    // t is 2 for images from SendPresentation, against 3 in
                                    // SendShared, 4 in SendGroupwork and 0 in SendTemplatePage.
                                    bsonWriter.WriteValue(2);
                                    bsonWriter.WritePropertyName("o");
                                    bsonWriter.WriteValue(1);
                                    bsonWriter.WritePropertyName("ix");
                                    // ix is fixed at 0 here. Only SendGroupwork writes a
                                    // caller-supplied index, and SendTemplatePage writes -1.
                                    bsonWriter.WriteValue(0);
                                    bsonWriter.WritePropertyName("g");
                                    bsonWriter.WriteValue(info.Id);
                                    bsonWriter.WritePropertyName("lk");
                                    bsonWriter.WriteValue(false);
                                    bsonWriter.WritePropertyName("x");
                                    bsonWriter.WriteValue(info.X);
                                    bsonWriter.WritePropertyName("y");
                                    bsonWriter.WriteValue(info.Y);
                                    bsonWriter.WritePropertyName("w");
                                    bsonWriter.WriteValue(info.Width);
                                    bsonWriter.WritePropertyName("h");
                                    bsonWriter.WriteValue(info.Height);
                                    bsonWriter.WritePropertyName("op");
                                    bsonWriter.WriteValue(info.Opacity);
                                    bsonWriter.WritePropertyName("ag");
                                    bsonWriter.WriteValue(info.Angle);
                                    bsonWriter.WritePropertyName("i");
                                    // Target is a string or null at this point, so the writer
                                    // emits a BSON string or a BSON null for "i".
                                    bsonWriter.WriteValue(info.Target);
                                    bsonWriter.WriteEndObject();
                                }

                                // ToArray hands the command its own copy of the bytes, so
                                // releasing ms afterwards does not change what Send transmits.
                                var command = new Command(this, header, ms.ToArray());
                                ms.Close();
                                ms.Dispose();

                                this.Send(command, -1, false);
                                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendImage");
                            }
                            else
                            {
                                // Encoding and sending share one try, so an unsupported bitmap
                                // type, an encoder failure or a send exception is logged and the
                                // loop moves on to the next object.
                                try
                                {
                                    byte[] bs = null;
                                    // A PngBitmapEncoder can be saved only once, so each image
                                    // gets a new instance, which receives exactly one frame below.
                                    var encorder = new PngBitmapEncoder();
                                    //画像(レンダを画像に変換)
                                    if (typeof(WriteableBitmap) == info.Target.GetType())
                                    {
                                        // The type checks compare GetType() for exact equality. A
                                        // subclass of one of these bitmap types therefore misses
                                        // its branch and falls through to the BitmapImage cast at
                                        // the end.
                                        encorder.Frames.Add(BitmapFrame.Create((WriteableBitmap)info.Target));
                                    }
                                    else if (typeof(RenderTargetBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((RenderTargetBitmap)info.Target));
                                    }
                                    else if (typeof(TransformedBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((TransformedBitmap)info.Target));
                                    }
                                    else if (typeof(CroppedBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((CroppedBitmap)info.Target));
                                    }
                                    else if (typeof(InteropBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((InteropBitmap)info.Target));
                                    }
                                    else
                                    {
                                        // Any Target type not matched above is cast to
                                        // BitmapImage. If it is not one, the InvalidCastException
                                        // ends in the catch below, and no command is sent for that
                                        // object.
                                        encorder.Frames.Add(BitmapFrame.Create((BitmapImage)info.Target));
                                    }

                                    //内部でGetがあるのでEncodingは後工程
                                    using (var ws = new WrappingStream(new MemoryStream()))
                                    {
                                        // Save writes the complete PNG into the wrapped memory
                                        // stream and leaves the position at its end.
                                        encorder.Save(ws);
                                        // Rewinding to 0 is required before Read; without it, Read
                                        // would start at the end and copy nothing into bs.
                                        ws.Position = 0;
                                        // bs is sized from Length after Save, so it holds exactly
                                        // the encoded PNG bytes.
                                        bs = new byte[ws.Length];
                                        ws.Read(bs, 0, bs.Length);
                                        ws.Close();
                                        ws.Dispose();
                                    }
                                    encorder = null;

                                    // When the encoding is empty, nothing is sent and the END
                                    // debug line is skipped, leaving only the BEGIN line for this
                                    // serial number.
                                    if (0 < bs.Length)
                                    {
                                        MemoryStream ms = new MemoryStream();                                                                            //メモリストリームへ
                                        try
                                        {
                                            using (var bsonWriter = new BsonWriter(ms))
                                            {
                                                bsonWriter.WriteStartObject();
                                                bsonWriter.WritePropertyName("t");
                                                // Same field layout and t value as the string branch
                                                // above, so the receiver sees one format whether "i"
                                                // holds a string, null or image bytes.
                                                bsonWriter.WriteValue(2);
                                                bsonWriter.WritePropertyName("o");
                                                bsonWriter.WriteValue(1);
                                                bsonWriter.WritePropertyName("ix");
                                                bsonWriter.WriteValue(0);
                                                bsonWriter.WritePropertyName("g");
                                                bsonWriter.WriteValue(info.Id);
                                                bsonWriter.WritePropertyName("lk");
                                                bsonWriter.WriteValue(false);
                                                bsonWriter.WritePropertyName("x");
                                                bsonWriter.WriteValue(info.X);
                                                bsonWriter.WritePropertyName("y");
                                                bsonWriter.WriteValue(info.Y);
                                                bsonWriter.WritePropertyName("w");
                                                bsonWriter.WriteValue(info.Width);
                                                bsonWriter.WritePropertyName("h");
                                                bsonWriter.WriteValue(info.Height);
                                                bsonWriter.WritePropertyName("op");
                                                bsonWriter.WriteValue(info.Opacity);
                                                bsonWriter.WritePropertyName("ag");
                                                bsonWriter.WriteValue(info.Angle);
                                                bsonWriter.WritePropertyName("i");
                                                // i carries the PNG bytes, which BsonWriter stores
                                                // as BSON binary data; ToArray passes a copy of bs.
                                                bsonWriter.WriteValue(bs.ToArray());
                                                bsonWriter.WriteEndObject();
                                            }

                                            // The command is built from ms only after the writer
                                            // has been disposed, by which point all of the
                                            // document has been flushed into ms.
                                            Command command = new Command(this, header, ms.ToArray());

                                            this.Send(command, -1, false);
                                            bs = null;
                                            ms.Close();
                                            ms.Dispose();
                                        }
                                        finally
                                        {
                                            // This finally runs whether or not Send throws, so ms
                                            // is released on the failure path too. A second
                                            // Dispose of a MemoryStream has no further effect.
                                            if (ms != null)
                                            {
                                                ms.Dispose();
                                            }
                                        }
                                        // END is logged only after a successful send; failures are
                                        // reported by the catch below instead.
                                        this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendImage");

                                    }
                                }
                                catch (Exception)
                                {
                                    // The failure is logged at LogCommon.Error with this image's
                                    // serial number and the END marker, so it pairs with the BEGIN
                                    // line. The exception itself is not recorded.
                                    this.Error((int)LogCommon.Error, PREFIX, no, "END", "SendImage");
                                }
                                finally
                                {
                                    // A full garbage collection runs after every image that goes
                                    // through the encoding branch, whether or not it succeeded.
                                    // With many images in one list, it runs once per image.
                                    System.GC.Collect();
                                }
                            }

                        }

                    }
                }
            }
        }

        /// <summary>
        /// Ends the presentation on the recipients' side. Like StartPresentation it carries an
        /// empty payload and does nothing outside server mode.
        /// </summary>
        public void StopPresentation(TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {

                //解説常設ページ終了
                int no = GetSerialNo("StopPresentation");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StopPresentation");

                string Identifier = CommandCode.GetValue("StopPresentation");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                var command = new Command(this, header, string.Empty);

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StopPresentation");

            }
        }

        /// <summary>
        /// Sends the shared-page index to the attending students before shared mode starts.
        /// SingleJsonN builds the single key "v", which PreStartSharedProc reads back as a number.
        /// </summary>
        public void PreStartShared(int index, TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {
                //常設ページ(基本図形なし)
                int no = GetSerialNo("PreStartShared");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "PreStartShared");

                string Identifier = CommandCode.GetValue("PreStartShared");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);

                //解説対象の生徒
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));
                var param = CommandHandlerBase.SingleJsonN("v", index);
                var command = new Command(this, header, param);

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "PreStartShared");
            }
        }

        /// <summary>
        /// Sends a page index from a LOCAL client towards the server. It reuses the PreStartShared
        /// identifier and the same "v" payload, so the command differs from the server's
        /// PreStartShared only in its header direction. In any other mode the call does nothing.
        /// </summary>
        public void ChangeSelectedPage(int index)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                //常設ページ(基本図形なし)
                int no = GetSerialNo("PreStartShared");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "PreStartShared");

                string Identifier = CommandCode.GetValue("PreStartShared");
                // The direction is reversed compared with the server senders: RunType.SERVER is
                // passed, and no recipient users are attached.
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.SERVER, CommandDataType.PARAM_STR, true);

                var param = CommandHandlerBase.SingleJsonN("v", index);
                var command = new Command(this, header, param);

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "PreStartShared");
            }
        }

        /// <summary>
        /// Empty-payload command that starts shared mode on the recipients. StartSharedProc
        /// forwards it without reading data.
        /// </summary>
        public void StartShared(TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {
                //解説常設ページ
                int no = GetSerialNo("StartShared");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StartShared");

                string Identifier = CommandCode.GetValue("StartShared");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);

                //解説対象の生徒
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                var command = new Command(this, header, string.Empty);

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StartShared");
            }
        }

        /// <summary>
        /// Shares note content in either direction and has no RunMode guard. The header direction
        /// depends on students: any students give LOCAL, and null or an empty array gives SERVER.
        /// Example: a server call with three students goes to LOCAL with their net codes attached,
        /// while a client call with students null goes to SERVER with no users.
        /// </summary>
        public void SendShared(object infos, TabletUser[] students = null)
        {

            var type = RunType.LOCAL;
            // The empty-array test matters as well as the null test, because an empty array also
            // switches the direction to SERVER.
            if (students == null || 0 == students.Count())
            {
                type = RunType.SERVER;
            }
            if (((DigitalNoteActionInfoList)infos).Infos != null && 0 < ((DigitalNoteActionInfoList)infos).Infos.Count())
            {
                //常設ページ(基本図形なし)
                int no = GetSerialNo("SendShared");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendShared");

                string Identifier = CommandCode.GetValue("SendShared");
                // The direction here comes from type, not a fixed RunType. The command type still
                // combines RunMode with CLIENT.
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, type, CommandDataType.PARAM_STR, true);

                //解説対象の生徒
                if (this.RunMode == RunType.SERVER)
                {
                    // Recipient net codes are attached only in server mode. A client sending keeps
                    // the header as CreateHeader1 produced it.
                    header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));
                }

                var command = new Command(this, header, ((DigitalNoteActionInfoList)infos));

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendShared");
            }
            {
                // Image objects are sent even when Infos was empty, because this block does not
                // depend on the list command above.
                if (((DigitalNoteActionInfoList)infos).ObjectInfos != null && 0 < ((DigitalNoteActionInfoList)infos).ObjectInfos.Count())
                {
                    foreach (DigitalNoteObjectActionInfo info in ((DigitalNoteActionInfoList)infos).ObjectInfos)
                    {
                        if (info.Object != 1)
                        {
                            continue;
                        }
                        {
                            int no = GetSerialNo("SendImage");
                            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendImage");

                            string Identifier = CommandCode.GetValue("SendImage");
                            // Image headers follow the same direction rule as the list command, so
                            // the list and the images from one call go to the same side.
                            CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, type, CommandDataType.PARAM_STR_BLOB, true);
                            if (this.RunMode == RunType.SERVER)
                            {
                                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));
                            }
                            if (info.Target == null || typeof(String) == info.Target.GetType())
                            {
                                MemoryStream ms = new MemoryStream();
                                using (var bsonWriter = new BsonWriter(ms))
                                {
                                    bsonWriter.WriteStartObject();
                                    bsonWriter.WritePropertyName("t");
                                    // t is 3 for images from the shared flow; the rest of the
                                    // layout matches the presentation images.
                                    bsonWriter.WriteValue(3);
                                    bsonWriter.WritePropertyName("o");
                                    bsonWriter.WriteValue(1);
                                    bsonWriter.WritePropertyName("ix");
                                    bsonWriter.WriteValue(0);
                                    bsonWriter.WritePropertyName("g");
                                    bsonWriter.WriteValue(info.Id);
                                    bsonWriter.WritePropertyName("lk");
                                    bsonWriter.WriteValue(false);
                                    bsonWriter.WritePropertyName("x");
                                    bsonWriter.WriteValue(info.X);
                                    bsonWriter.WritePropertyName("y");
                                    bsonWriter.WriteValue(info.Y);
                                    bsonWriter.WritePropertyName("w");
                                    bsonWriter.WriteValue(info.Width);
                                    bsonWriter.WritePropertyName("h");
                                    bsonWriter.WriteValue(info.Height);
                                    bsonWriter.WritePropertyName("op");
                                    bsonWriter.WriteValue(info.Opacity);
                                    bsonWriter.WritePropertyName("ag");
                                    bsonWriter.WriteValue(info.Angle);
                                    bsonWriter.WritePropertyName("i");
                                    bsonWriter.WriteValue(info.Target);
                                    bsonWriter.WriteEndObject();
                                }

                                // As in SendPresentation, the command holds its own byte copy, so
                                // closing ms afterwards is harmless.
                                var command = new Command(this, header, ms.ToArray());
                                ms.Close();
                                ms.Dispose();

                                this.Send(command, -1, false);
                                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendImage");

                            }
                            else
                            {
                                try
                                {
                                    byte[] bs = null;
                                    var encorder = new PngBitmapEncoder();
                                    //画像(レンダを画像に変換)
                                    if (typeof(WriteableBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((WriteableBitmap)info.Target));
                                    }
                                    else if (typeof(RenderTargetBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((RenderTargetBitmap)info.Target));
                                    }
                                    else if (typeof(TransformedBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((TransformedBitmap)info.Target));
                                    }
                                    else if (typeof(CroppedBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((CroppedBitmap)info.Target));
                                    }
                                    else if (typeof(InteropBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((InteropBitmap)info.Target));
                                    }
                                    else
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((BitmapImage)info.Target));
                                    }

                                    //内部でGetがあるのでEncodingは後工程
                                    using (var ws = new WrappingStream(new MemoryStream()))
                                    {
                                        encorder.Save(ws);
                                        // Rewinding is required here for the same reason as in
                                        // SendPresentation: Read copies from the current position.
                                        ws.Position = 0;
                                        bs = new byte[ws.Length];
                                        ws.Read(bs, 0, bs.Length);
                                        ws.Close();
                                        ws.Dispose();
                                    }
                                    encorder = null;

                                    // An empty encoding sends nothing and leaves this serial
                                    // number without an END line.
                                    if (0 < bs.Length)
                                    {
                                        MemoryStream ms = new MemoryStream();                                                                            //メモリストリームへ
                                        try
                                        {
                                            using (var bsonWriter = new BsonWriter(ms))
                                            {
                                                bsonWriter.WriteStartObject();
                                                bsonWriter.WritePropertyName("t");
                                                bsonWriter.WriteValue(3);
                                                bsonWriter.WritePropertyName("o");
                                                bsonWriter.WriteValue(1);
                                                bsonWriter.WritePropertyName("ix");
                                                bsonWriter.WriteValue(0);
                                                bsonWriter.WritePropertyName("g");
                                                bsonWriter.WriteValue(info.Id);
                                                bsonWriter.WritePropertyName("lk");
                                                bsonWriter.WriteValue(false);
                                                bsonWriter.WritePropertyName("x");
                                                bsonWriter.WriteValue(info.X);
                                                bsonWriter.WritePropertyName("y");
                                                bsonWriter.WriteValue(info.Y);
                                                bsonWriter.WritePropertyName("w");
                                                bsonWriter.WriteValue(info.Width);
                                                bsonWriter.WritePropertyName("h");
                                                bsonWriter.WriteValue(info.Height);
                                                bsonWriter.WritePropertyName("op");
                                                bsonWriter.WriteValue(info.Opacity);
                                                bsonWriter.WritePropertyName("ag");
                                                bsonWriter.WriteValue(info.Angle);
                                                bsonWriter.WritePropertyName("i");
                                                // The PNG bytes become BSON binary data under "i".
                                                bsonWriter.WriteValue(bs.ToArray());
                                                bsonWriter.WriteEndObject();
                                            }


                                            Command command = new Command(this, header, ms.ToArray());

                                            this.Send(command, -1, false);
                                            bs = null;
                                            ms.Close();
                                            ms.Dispose();
                                        }
                                        finally
                                        {
                                            if (ms != null)
                                            {
                                                ms.Dispose();
                                            }
                                        }
                                        this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendImage");
                                    }
                                }
                                catch (Exception)
                                {
                                    // The error line reuses this image's serial number, and the
                                    // loop then continues with the next object.
                                    this.Error((int)LogCommon.Error, PREFIX, no, "END", "SendImage");
                                }
                                finally
                                {
                                    // A forced collection runs once per encoded image on success
                                    // or failure, here as in the other senders.
                                    System.GC.Collect();
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Ends shared mode on the recipients' side with an empty payload; server mode only.
        /// </summary>
        public void StopShared(TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {
                //解説常設ページ
                int no = GetSerialNo("StopShared");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StopShared");

                string Identifier = CommandCode.GetValue("StopShared");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                var command = new Command(this, header, string.Empty);

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StopShared");
            }
        }

        /// <summary>
        /// Starts comparison mode from either side. Both flags are sent as integers under t and r
        /// through BooleanToInt, and StartComparisonProc turns them back with IntToBoolean. The
        /// serial number and both debug lines are produced in every mode, even when neither branch
        /// sends.
        /// </summary>
        public void StartComparison(bool bDigitalNotePage = false, bool bReception = false, TabletUser[] students = null)
        {
            int no = GetSerialNo("StartComparison");
            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StartComparison");
            if (this.RunMode == RunType.SERVER)
            {

                string Identifier = CommandCode.GetValue("StartComparison");
                // In the server branch the command is addressed with RunType.LOCAL and carries the
                // attendance net codes of students.
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);

                //解説対象の生徒
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));


                var values = new List<KeyValuePair<string, Object>> {
                    Command.KV("t", BooleanToInt(bDigitalNotePage)),
                    Command.KV("r", BooleanToInt(bReception)),
                };
                var command = new Command(this, header, values.ToArray());

                this.Send(command, -1, false);

            }
            else if (this.RunMode == RunType.LOCAL)
            {

                string Identifier = CommandCode.GetValue("StartComparison");
                // In the local branch the command is sent with RunType.SERVER and no users, so the
                // students argument is ignored.
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.SERVER, CommandDataType.PARAM_STR, true);

                var values = new List<KeyValuePair<string, Object>> {
                    Command.KV("t", BooleanToInt(bDigitalNotePage)),
                    Command.KV("r", BooleanToInt(bReception)),
                };
                var command = new Command(this, header, values.ToArray());

                this.Send(command, -1, false);

            }
            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StartComparison");
        }

        /// <summary>
        /// Ends comparison mode, server only. It carries the same two flags as StartComparison, and
        /// StopComparisonProc decodes them.
        /// </summary>
        public void StopComparison(bool bDigitalNotePage = false, bool bReception = false, TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {

                int no = GetSerialNo("StopComparison");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StopComparison");

                string Identifier = CommandCode.GetValue("StopComparison");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));


                var values = new List<KeyValuePair<string, Object>> {
                    Command.KV("t", BooleanToInt(bDigitalNotePage)),
                    Command.KV("r", BooleanToInt(bReception)),
                };
                var command = new Command(this, header, values.ToArray());

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StopComparison");
            }
        }

        /// <summary>
        /// Sends the group-work setup before group work starts. info must be a
        /// DigitalNoteGroupWorkInfo or null, because the direct cast throws InvalidCastException
        /// for any other type.
        /// </summary>
        public void PreStartGroupwork(Object info, TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {
                //開始前情報
                int no = GetSerialNo("PreStartGroupwork");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "PreStartGroupwork");

                string Identifier = CommandCode.GetValue("PreStartGroupwork");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);

                //解説対象の生徒
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));
                // The group-work info object is the payload. PreStartGroupworkProc reads it back
                // as DigitalNoteGroupWorkInfo and rejects a null result.
                var command = new Command(this, header, (DigitalNoteGroupWorkInfo)info);

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "PreStartGroupwork");

            }
        }

        /// <summary>
        /// Starts group work with an empty payload; server mode only.
        /// </summary>
        public void StartGroupwork(TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {
                //解説開始
                int no = GetSerialNo("StartGroupwork");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StartGroupwork");

                string Identifier = CommandCode.GetValue("StartGroupwork");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);

                //解説対象の生徒
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                var command = new Command(this, header, string.Empty);

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StartGroupwork");
            }
        }

        /// <summary>
        /// Uses the same two-phase send and direction rule as SendShared, plus an index written
        /// into the ix field of every image payload. The list command itself does not carry the
        /// index. Example: index 2 with students null on a client sends the list and each image
        /// towards SERVER, with each image holding ix = 2.
        /// </summary>
        public void SendGroupwork(int index, object infos, TabletUser[] students = null)
        {

            var type = RunType.LOCAL;
            if (students == null || 0 == students.Count())
            {
                type = RunType.SERVER;
            }
            if (((DigitalNoteActionInfoList)infos).Infos != null && 0 < ((DigitalNoteActionInfoList)infos).Infos.Count())
            {
                //常設ページ(基本図形なし)
                int no = GetSerialNo("SendGroupwork");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendGroupwork");

                string Identifier = CommandCode.GetValue("SendGroupwork");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, type, CommandDataType.PARAM_STR, true);

                //解説対象の生徒
                if (this.RunMode == RunType.SERVER)
                {
                    header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));
                }

                var command = new Command(this, header, ((DigitalNoteActionInfoList)infos));

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendGroupwork");
            }

            {
                if (((DigitalNoteActionInfoList)infos).ObjectInfos != null && 0 < ((DigitalNoteActionInfoList)infos).ObjectInfos.Count())
                {
                    foreach (DigitalNoteObjectActionInfo info in ((DigitalNoteActionInfoList)infos).ObjectInfos)
                    {
                        if (info.Object != 1)
                        {
                            continue;
                        }
                        {
                            int no = GetSerialNo("SendImage");
                            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendImage");

                            string Identifier = CommandCode.GetValue("SendImage");
                            CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, type, CommandDataType.PARAM_STR_BLOB, true);
                            if (this.RunMode == RunType.SERVER)
                            {
                                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));
                            }
                            if (info.Target == null || typeof(String) == info.Target.GetType())
                            {
                                MemoryStream ms = new MemoryStream();
                                using (var bsonWriter = new BsonWriter(ms))
                                {
                                    bsonWriter.WriteStartObject();
                                    bsonWriter.WritePropertyName("t");
                                    // t is 4 for images from the group-work flow.
                                    bsonWriter.WriteValue(4);
                                    bsonWriter.WritePropertyName("o");
                                    bsonWriter.WriteValue(1);
                                    bsonWriter.WritePropertyName("ix");
                                    // ix holds the caller's index here, unlike the fixed 0 of the
                                    // presentation and shared flows.
                                    bsonWriter.WriteValue(index);
                                    bsonWriter.WritePropertyName("g");
                                    bsonWriter.WriteValue(info.Id);
                                    bsonWriter.WritePropertyName("lk");
                                    bsonWriter.WriteValue(false);
                                    bsonWriter.WritePropertyName("x");
                                    bsonWriter.WriteValue(info.X);
                                    bsonWriter.WritePropertyName("y");
                                    bsonWriter.WriteValue(info.Y);
                                    bsonWriter.WritePropertyName("w");
                                    bsonWriter.WriteValue(info.Width);
                                    bsonWriter.WritePropertyName("h");
                                    bsonWriter.WriteValue(info.Height);
                                    bsonWriter.WritePropertyName("op");
                                    bsonWriter.WriteValue(info.Opacity);
                                    bsonWriter.WritePropertyName("ag");
                                    bsonWriter.WriteValue(info.Angle);
                                    bsonWriter.WritePropertyName("i");
                                    bsonWriter.WriteValue(info.Target);
                                    bsonWriter.WriteEndObject();
                                }

                                var command = new Command(this, header, ms.ToArray());
                                ms.Close();
                                ms.Dispose();

                                this.Send(command, -1, false);
                                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendImage");

                            }
                            else
                            {
                                try
                                {
                                    byte[] bs = null;
                                    var encorder = new PngBitmapEncoder();
                                    //画像(レンダを画像に変換)
                                    if (typeof(WriteableBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((WriteableBitmap)info.Target));
                                    }
                                    else if (typeof(RenderTargetBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((RenderTargetBitmap)info.Target));
                                    }
                                    else if (typeof(TransformedBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((TransformedBitmap)info.Target));
                                    }
                                    else if (typeof(CroppedBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((CroppedBitmap)info.Target));
                                    }
                                    else if (typeof(InteropBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((InteropBitmap)info.Target));
                                    }
                                    else
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((BitmapImage)info.Target));
                                    }

                                    //内部でGetがあるのでEncodingは後工程
                                    using (var ws = new WrappingStream(new MemoryStream()))
                                    {
                                        // The encoder writes the whole PNG in one Save, after
                                        // which the stream is rewound and copied into bs.
                                        encorder.Save(ws);
                                        ws.Position = 0;
                                        bs = new byte[ws.Length];
                                        ws.Read(bs, 0, bs.Length);
                                        ws.Close();
                                        ws.Dispose();
                                    }
                                    encorder = null;

                                    // Nothing is sent for an empty encoding, as in the other
                                    // senders.
                                    if (0 < bs.Length)
                                    {
                                        MemoryStream ms = new MemoryStream();                                                                            //メモリストリームへ
                                        try
                                        {
                                            using (var bsonWriter = new BsonWriter(ms))
                                            {
                                                bsonWriter.WriteStartObject();
                                                bsonWriter.WritePropertyName("t");
                                                bsonWriter.WriteValue(4);
                                                bsonWriter.WritePropertyName("o");
                                                bsonWriter.WriteValue(1);
                                                bsonWriter.WritePropertyName("ix");
                                                bsonWriter.WriteValue(index);
                                                bsonWriter.WritePropertyName("g");
                                                bsonWriter.WriteValue(info.Id);
                                                bsonWriter.WritePropertyName("lk");
                                                bsonWriter.WriteValue(false);
                                                bsonWriter.WritePropertyName("x");
                                                bsonWriter.WriteValue(info.X);
                                                bsonWriter.WritePropertyName("y");
                                                bsonWriter.WriteValue(info.Y);
                                                bsonWriter.WritePropertyName("w");
                                                bsonWriter.WriteValue(info.Width);
                                                bsonWriter.WritePropertyName("h");
                                                bsonWriter.WriteValue(info.Height);
                                                bsonWriter.WritePropertyName("op");
                                                bsonWriter.WriteValue(info.Opacity);
                                                bsonWriter.WritePropertyName("ag");
                                                bsonWriter.WriteValue(info.Angle);
                                                bsonWriter.WritePropertyName("i");
                                                // The PNG bytes are stored as BSON binary under "i",
                                                // alongside this flow's ix index.
                                                bsonWriter.WriteValue(bs.ToArray());
                                                bsonWriter.WriteEndObject();
                                            }


                                            Command command = new Command(this, header, ms.ToArray());

                                            this.Send(command, -1, false);
                                            bs = null;
                                            ms.Close();
                                            ms.Dispose();
                                        }
                                        finally
                                        {
                                            if (ms != null)
                                            {
                                                ms.Dispose();
                                            }
                                        }
                                        this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendImage");
                                    }
                                }
                                catch (Exception)
                                {
                                    // A failed image is logged with its own serial number, and the
                                    // loop continues with the next entry.
                                    this.Error((int)LogCommon.Error, PREFIX, no, "END", "SendImage");
                                }
                                finally
                                {
                                    System.GC.Collect();
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Ends group work with an empty payload; server mode only.
        /// </summary>
        public void StopGroupwork(TabletUser[] students = null)
        {
            if (this.RunMode == RunType.SERVER)
            {
                //解説終了
                int no = GetSerialNo("StopGroupwork");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StopGroupwork");

                string Identifier = CommandCode.GetValue("StopGroupwork");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);
                header.AddUsers(CommandManager.Manager.GetAttendanceStudentNetCode(students));

                var command = new Command(this, header, string.Empty);

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StopGroupwork");
            }
        }

        /// <summary>
        /// Distributes a template page to the students chosen by GetSelectedStudentNetCode, not the
        /// attendance list used elsewhere. It runs in any RunMode and always passes RunType.LOCAL.
        /// It blocks the calling thread for 500 ms between the list command and the images, even
        /// when no list command was sent.
        /// </summary>
        public void SendTemplatePage(Object infos, TabletUser[] students = null)
        {
            //Server -> Client
            if (((DigitalNoteActionInfoList)infos).Infos != null && 0 < ((DigitalNoteActionInfoList)infos).Infos.Count())
            {
                //常設ページ(基本図形なし)
                int no = GetSerialNo("SendTemplatePage");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendTemplatePage");

                string Identifier = CommandCode.GetValue("SendTemplatePage");
                CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR, true);

                //解説対象の生徒
                header.AddUsers(CommandManager.Manager.GetSelectedStudentNetCode(students));

                // The list travels as the payload, as in SendPresentation.
                var command = new Command(this, header, ((DigitalNoteActionInfoList)infos));

                this.Send(command, -1, false);
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendTemplatePage");

            }

            //判別するため暫しコマンドを遅らせる
            System.Threading.Thread.Sleep(500);

            //常設ページではBinaryはそのまま配布する
            {
                // After the pause, each entry with Object 1 is sent as a PNG blob with t = 0 and
                // ix = -1.
                if (((DigitalNoteActionInfoList)infos).ObjectInfos != null && 0 < ((DigitalNoteActionInfoList)infos).ObjectInfos.Count())
                {
                    foreach (DigitalNoteObjectActionInfo info in ((DigitalNoteActionInfoList)infos).ObjectInfos)
                    {
                        if (info.Object != 1)
                        {
                            continue;
                        }
                        {
                            int no = GetSerialNo("SendImage");
                            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendImage");

                            string Identifier = CommandCode.GetValue("SendImage");
                            CommandHeaderVer1 header = CreateHeader1((CommandType)((byte)this.RunMode | (byte)RunType.CLIENT), Identifier, RunType.LOCAL, CommandDataType.PARAM_STR_BLOB, true);
                            // The recipients again come from GetSelectedStudentNetCode, so the
                            // images reach the same students as the list command.
                            header.AddUsers(CommandManager.Manager.GetSelectedStudentNetCode(students));

                            //バイナリを配布で確定
                            {
                                try
                                {
                                    // There is no null or string branch here, so every Target goes
                                    // through PNG encoding. A null Target throws at GetType and a
                                    // string fails the BitmapImage cast; the catch below logs both
                                    // as errors.
                                    byte[] bs = null;
                                    var encorder = new PngBitmapEncoder();
                                    //画像(レンダを画像に変換)
                                    if (typeof(WriteableBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((WriteableBitmap)info.Target));
                                    }
                                    else if (typeof(RenderTargetBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((RenderTargetBitmap)info.Target));
                                    }
                                    else if (typeof(TransformedBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((TransformedBitmap)info.Target));
                                    }
                                    else if (typeof(CroppedBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((CroppedBitmap)info.Target));
                                    }
                                    else if (typeof(InteropBitmap) == info.Target.GetType())
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((InteropBitmap)info.Target));
                                    }
                                    else
                                    {
                                        encorder.Frames.Add(BitmapFrame.Create((BitmapImage)info.Target));
                                    }


                                    //内部でGetがあるのでEncodingは後工程
                                    using (var ws = new WrappingStream(new MemoryStream()))
                                    {
                                        // Save fills the wrapped stream with the PNG, and the
                                        // stream is then rewound and copied into bs.
                                        encorder.Save(ws);
                                        ws.Position = 0;
                                        bs = new byte[ws.Length];
                                        ws.Read(bs, 0, bs.Length);
                                        ws.Close();
                                        ws.Dispose();
                                    }
                                    encorder = null;

                                    // Nothing is sent and no END line is logged when the encoding
                                    // is empty.
                                    if (0 < bs.Length)
                                    {
                                        MemoryStream ms = new MemoryStream();                                                                            //メモリストリームへ
                                        try
                                        {
                                            using (var bsonWriter = new BsonWriter(ms))
                                            {
                                                bsonWriter.WriteStartObject();
                                                bsonWriter.WritePropertyName("t");
                                                // t is 0 for template-page images, a value no other
                                                // sender in this class uses.
                                                bsonWriter.WriteValue(0);
                                                bsonWriter.WritePropertyName("o");
                                                bsonWriter.WriteValue(1);
                                                bsonWriter.WritePropertyName("ix");
                                                // ix is -1 here, where the other flows write 0 or
                                                // the caller's index.
                                                bsonWriter.WriteValue(-1);
                                                bsonWriter.WritePropertyName("g");
                                                bsonWriter.WriteValue(info.Id);
                                                bsonWriter.WritePropertyName("lk");
                                                bsonWriter.WriteValue(false);
                                                bsonWriter.WritePropertyName("x");
                                                bsonWriter.WriteValue(info.X);
                                                bsonWriter.WritePropertyName("y");
                                                bsonWriter.WriteValue(info.Y);
                                                bsonWriter.WritePropertyName("w");
                                                bsonWriter.WriteValue(info.Width);
                                                bsonWriter.WritePropertyName("h");
                                                bsonWriter.WriteValue(info.Height);
                                                bsonWriter.WritePropertyName("op");
                                                bsonWriter.WriteValue(info.Opacity);
                                                bsonWriter.WritePropertyName("ag");
                                                bsonWriter.WriteValue(info.Angle);
                                                bsonWriter.WritePropertyName("i");
                                                bsonWriter.WriteValue(bs.ToArray());
                                                bsonWriter.WriteEndObject();
                                            }


                                            // The command takes a copy of the finished BSON bytes
                                            // from ms.
                                            Command command = new Command(this, header, ms.ToArray());

                                            this.Send(command, -1, false);
                                            bs = null;
                                            ms.Close();
                                            ms.Dispose();
                                        }
                                        finally
                                        {
                                            if (ms != null)
                                            {
                                                ms.Dispose();
                                            }
                                        }
                                        this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendImage");
                                    }
                                }
                                catch (Exception)
                                {
                                    // The error line reuses this image's serial number; the next
                                    // object is still processed.
                                    this.Error((int)LogCommon.Error, PREFIX, no, "END", "SendImage");
                                }
                                finally
                                {
                                    // Forces a collection after every template image, whether it
                                    // succeeded or failed.
                                    System.GC.Collect();
                                }
                            }
                        }

                    }

                }

            }
        }


        //Receive from Peer

        //解説者が解説管理者向けに解説を
        public void DigitalNoteControlProc(object sender, ICommandEventArgs e)
        {
			// Acts only on a LOCAL client. On any other side the command is left unhandled and
			// nothing is logged.
			if (this.RunMode == RunType.LOCAL) 
			{
				int no = GetSerialNo ("DigitalNoteControl");
				this.Debug (CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "DigitalNoteControl");

				// v is read as a long and then narrowed to int, matching the int that
				// DigitalNoteControl sends.
				int type           = (int)((long)e.GetJsonValue () ["v"]);

				// Passes the value to the "main" target as DigitalNoteControlReceived, with this
				// handler as the sender and the method name as the last argument.
				this.Talk ("main", "DigitalNoteControlReceived", this, new object[] { type }, "DigitalNoteControlProc");
				// Handled is set only after Talk returns, so an exception from Talk leaves the
				// event unhandled.
				e.Handled = true;

				this.Debug (CommandConst.LOG_BEGIN, PREFIX, no, "END", "DigitalNoteControl");
			}
        }

        //解説者が解説OKを出す
        public void PreStartPresentationProc(object sender, ICommandEventArgs e)
        {
            // Rebuilds the presenting user on a LOCAL client from the n, s and fn keys written by
            // PreStartPresentation.
            if (this.RunMode == RunType.LOCAL)
            {
                int no = GetSerialNo("PreStartPresentationProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "PreStartPresentationProc");


                var user = new TabletUser();

                // byte.Parse on the text form of n limits net codes to 0–255. A larger value
                // throws OverflowException, and the event is then not marked handled.
                user.NetCode = byte.Parse(e.GetJsonValue()["n"].ToString());
                user.User = new User();
                // s becomes SysUserId through long.Parse of its text. The value is 0 when the
                // sender had no User.
                user.User.SysUserId = long.Parse(e.GetJsonValue()["s"].ToString());
                // fn is stored in FirstName of the new User, and every other User field keeps its
                // default.
                user.User.FirstName = e.GetJsonValue()["fn"].ToString();
                this.Talk("main", "PreStartPresentationReceived", this, new object[] { user }, "PreStartPresentationProc");

                e.Handled = true;

                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "PreStartPresentationProc");
            }
        }

        /// <summary>
        /// Forwards StartPresentationReceived with no arguments, on LOCAL clients only.
        /// </summary>
        public void StartPresentationProc(object sender, ICommandEventArgs e)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                //解説者
                int no = GetSerialNo("StartPresentationProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StartPresentationProc");


                this.Talk("main", "StartPresentationReceived", this, null, "StartPresentationProc");

                e.Handled = true;


                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StartPresentationProc");
            }
        }

        public void SendPresentationProc(object sender, ICommandEventArgs e)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                //解説者
                int no = GetSerialNo("SendPresentationProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendPresentationProc");


                // Reads back the action list that SendPresentation sent as its payload.
                DigitalNoteActionInfoList infos = e.GetJsonValue<DigitalNoteActionInfoList>();

                if (infos == null)
                {
                    // When no list comes back, this returns without setting Handled and without an
                    // END line. SendSharedProc, by contrast, marks such a command handled and logs
                    // an error.
                    return;
                }

                // The whole list is forwarded as one argument; images sent as separate SendImage
                // blobs are not part of it.
                this.Talk("main", "SendPresentationReceived", this, new object[] { infos }, "SendPresentationProc");

                e.Handled = true;

                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendPresentationProc");
            }
        }

        public void StopPresentationProc(object sender, ICommandEventArgs e)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                //解説者
                int no = GetSerialNo("SendPresentationProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendPresentationProc");

                // Forwards StopPresentationReceived with no arguments, on LOCAL clients only.
                this.Talk("main", "StopPresentationReceived", this, null, "StopPresentationProc");
                e.Handled = true;

                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendPresentationProc");
            }
        }

        /// <summary>
        /// Has no RunMode check, so it runs on whichever side receives the command. The int v it
        /// forwards is the page index written by PreStartShared or ChangeSelectedPage.
        /// </summary>
        public void PreStartSharedProc(object sender, ICommandEventArgs e)
        {
            int no = GetSerialNo("PreStartSharedProc");
            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "PreStartSharedProc");


            // v arrives as a long and is narrowed to int before being forwarded.
            int type = (int)((long)e.GetJsonValue()["v"]);

            this.Talk("main", "PreStartSharedReceived", this, new object[] { type }, "PreStartSharedProc");

            e.Handled = true;

            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "PreStartSharedProc");
        }

        /// <summary>
        /// Has no RunMode check and forwards StartSharedReceived with no arguments on any side.
        /// </summary>
        public void StartSharedProc(object sender, ICommandEventArgs e)
        {
            int no = GetSerialNo("StartSharedProc");
            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StartSharedProc");


            this.Talk("main", "StartSharedReceived", this, null, "StartSharedProc");
            e.Handled = true;

            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StartSharedProc");

        }
        /// <summary>
        /// Runs in every RunMode, matching SendShared, which can send in either direction.
        /// </summary>
        public void SendSharedProc(object sender, ICommandEventArgs e)
        {
            int no = GetSerialNo("SendSharedProc");
            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendSharedProc");


            DigitalNoteActionInfoList infos = e.GetJsonValue<DigitalNoteActionInfoList>();
            // A null list is marked handled and logged as an error, so it is consumed without
            // reaching "main".
            if (infos == null)
            {
                e.Handled = true;
                this.Error((int)LogCommon.Error, PREFIX, no, "END", "SendSharedProc");
                return;
            }

            this.Talk("main", "SendSharedReceived", this, new object[] { infos }, "SendSharedProc");

            e.Handled = true;

            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendSharedProc");
        }

        /// <summary>
        /// Forwards StopSharedReceived on LOCAL clients only.
        /// </summary>
        public void StopSharedProc(object sender, ICommandEventArgs e)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                int no = GetSerialNo("StopSharedProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StopSharedProc");


                this.Talk("main", "StopSharedReceived", this, null, "StopSharedProc");
                e.Handled = true;

                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StopSharedProc");
            }
        }

        /// <summary>
        /// Decodes the t and r integers written by StartComparison back to booleans and forwards
        /// them in that order.
        /// </summary>
        public void StartComparisonProc(object sender, ICommandEventArgs e)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                int no = GetSerialNo("StartComparisonProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StartComparisonProc");


                // Each value goes from long to int and then through IntToBoolean, reversing
                // BooleanToInt on the sending side.
                bool bDigitalNotePage = IntToBoolean((int)((long)e.GetJsonValue()["t"]));
                bool bReception       = IntToBoolean((int)((long)e.GetJsonValue()["r"]));

                this.Talk("main", "StartComparisonReceived", this, new object[] { bDigitalNotePage, bReception }, "StartComparisonProc");
                e.Handled = true;

                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StartComparisonProc");
            }
        }

        /// <summary>
        /// Uses the same decoding as StartComparisonProc and forwards the result as
        /// StopComparisonReceived.
        /// </summary>
        public void StopComparisonProc(object sender, ICommandEventArgs e)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                int no = GetSerialNo("StopComparisonProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StopComparisonProc");


                bool bDigitalNotePage = IntToBoolean((int)((long)e.GetJsonValue()["t"]));
                bool bReception       = IntToBoolean((int)((long)e.GetJsonValue()["r"]));

                this.Talk("main", "StopComparisonReceived", this, new object[] { bDigitalNotePage, bReception }, "StopComparisonProc");
                e.Handled = true;

                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StopComparisonProc");
            }
        }

        /// <summary>
        /// Reads the group-work setup sent by PreStartGroupwork; only LOCAL clients act on it.
        /// </summary>
        public void PreStartGroupworkProc(object sender, ICommandEventArgs e)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                int no = GetSerialNo("PreStartGroupworkProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "PreStartGroupworkProc");


                // A null result is marked handled and logged as an error, so it never reaches
                // "main".
                DigitalNoteGroupWorkInfo infos = e.GetJsonValue<DigitalNoteGroupWorkInfo>();
                if (infos == null)
                {
                    e.Handled = true;
                    this.Error((int)LogCommon.Error, PREFIX, no, "END", "PreStartGroupworkProc");
                    return;
                }

                this.Talk("main", "PreStartGroupworkReceived", this, new object[] { infos }, "PreStartGroupworkProc");

                e.Handled = true;

                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "PreStartGroupworkProc");
            }
        }

        /// <summary>
        /// Forwards StartGroupworkReceived with no arguments on LOCAL clients.
        /// </summary>
        public void StartGroupworkProc(object sender, ICommandEventArgs e)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                int no = GetSerialNo("StartGroupworkProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StartGroupworkProc");


                this.Talk("main", "StartGroupworkReceived", this, null, "StartGroupworkProc");

                e.Handled = true;

                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StartGroupworkProc");
            }
        }

        /// <summary>
        /// Has no RunMode check, like SendSharedProc, so both sides process incoming group-work
        /// content.
        /// </summary>
        public void SendGroupworkProc(object sender, ICommandEventArgs e)
        {
            int no = GetSerialNo("SendGroupworkProc");
            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendGroupworkProc");


            DigitalNoteActionInfoList infos = e.GetJsonValue<DigitalNoteActionInfoList>();
            if (infos == null)
            {
                e.Handled = true;
                this.Error((int)LogCommon.Error, PREFIX, no, "END", "SendGroupworkProc");
                return;
            }

            // The header is cast to CommandHeaderVer1, the header type every sender in this class
            // creates, so that its NetworkCode can be read.
            CommandHeaderVer1 header = (CommandHeaderVer1)e.Header;

            // The NetworkCode from the incoming header comes before the list in the forwarded
            // arguments. This is the only handler here that passes header data along.
            this.Talk("main", "SendGroupworkReceived", this, new object[] { header.NetworkCode, infos }, "SendGroupworkProc");

            e.Handled = true;

            this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendGroupworkProc");


        }

        /// <summary>
        /// Forwards StopGroupworkReceived with no arguments on LOCAL clients.
        /// </summary>
        public void StopGroupworkProc(object sender, ICommandEventArgs e)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                int no = GetSerialNo("StopGroupworkProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StopGroupworkProc");


                this.Talk("main", "StopGroupworkReceived", this, null, "StopGroupworkProc");
                e.Handled = true;

                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StopGroupworkProc");
            }
        }

        /// <summary>
        /// Receives the template page list on LOCAL clients and forwards it as
        /// SendTemplatePageReceived.
        /// </summary>
        public void SendTemplatePageProc(object sender, ICommandEventArgs e)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                int no = GetSerialNo("StopGroupworkProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "StopGroupworkProc");


                DigitalNoteActionInfoList infos = e.GetJsonValue<DigitalNoteActionInfoList>();
                // A null list is marked handled and logged as an error, as in SendSharedProc.
                if (infos == null)
                {
                    e.Handled = true;
                    this.Error((int)LogCommon.Error, PREFIX, no, "END", "StopGroupworkProc");
                    return;
                }

                this.Talk("main", "SendTemplatePageReceived", this, new object[] { infos }, "SendTemplatePageProc");

                e.Handled = true;

                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "StopGroupworkProc");
            }
        }

        /// <summary>
        /// Receives a single DigitalNoteObjectActionInfo rather than a list and forwards it as
        /// SendUndefObjectReceived; LOCAL clients only.
        /// </summary>
        public void SendUndefObjectProc(object sender, ICommandEventArgs e)
        {
            if (this.RunMode == RunType.LOCAL)
            {
                int no = GetSerialNo("SendUndefObjectProc");
                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "BEGIN", "SendUndefObjectProc");


                DigitalNoteObjectActionInfo infos = e.GetJsonValue<DigitalNoteObjectActionInfo>();
                // A null object is marked handled and logged as an error, so nothing is forwarded.
                if (infos == null)
                {
                    e.Handled = true;
                    this.Error((int)LogCommon.Error, PREFIX, no, "END", "SendUndefObjectProc");
                    return;
                }

                this.Talk("main", "SendUndefObjectReceived", this, new object[] { infos }, "SendUndefObjectProc");

                e.Handled = true;

                this.Debug(CommandConst.LOG_BEGIN, PREFIX, no, "END", "SendUndefObjectProc");
            }
        }
    }

}
