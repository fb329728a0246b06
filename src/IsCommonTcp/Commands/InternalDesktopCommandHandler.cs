/*
 * Builds image and desktop commands as BSON payloads and sends them between the teacher and
 * school-server roles, and turns the matching incoming commands into "main" events. Each sender
 * first checks RunMode and does nothing in the wrong role. It then builds a CommandHeaderVer1
 * whose command code is looked up with GetMethodName(), adds recipient network codes when the
 * teacher is sending, writes a small BSON object with short keys, and passes the bytes to
 * base.Send. Each *Proc receiver checks the role, reads the same keys back from e.GetJsonValue(),
 * and forwards the values through Talk to "main" under an event name. The key names ("ix", "i",
 * "t", "o", "g", "lk") are the only contract between sender and receiver, so a key changed on one
 * side must be changed on the other.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using DalneVex.TCAT.Commands;
using DalneVex.TCAT.Commands.Headers;
using DalneVex.TCAT.Data;
using DalneVex.TCAT.Logs;
using IsCommonData.Model;

namespace IsCommonTcp.Commands
{
    /// <summary>
    /// 教材作業用コマンド ハンドラ クラス
    /// </summary>
    internal class InternalDesktopCommandHandler : TcpCommandHandler
    {
        /// <summary>
        /// 接頭子
        /// </summary>
        public const string PREFIX = "IMG_";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="manager"></param>
        public InternalDesktopCommandHandler( CommandManagerBase manager )
            : base( manager )
        {
            // The log line is written before Target is set, so it uses serial number 0 rather than
            // a value from GetSerialNo().
            this.Debug( LogLevel.INFORMATION, PREFIX, 0, "BEGIN", "InternalDesktopCommandHandler" );
            // Stores the image command target as a uint, cast from the TCAT_TARGET enum member
            // CmdImage.
            this.Target = ( uint )IsCommonData.Data.TCAT_TARGET.CmdImage;
        }

        /// <summary>
        /// 教材作業システムプロセス起動コマンドを送信する
        /// </summary>
        /// <param name="students">相手先</param>
        public void StartDesktop( TabletUser[] students )
        {
            // Only the teacher role sends this; in any other role the call returns silently, with
            // no log.
            if ( RunType.Teacher == this.RunMode )
            {
                int serialNo = CommandHandlerBase.GetSerialNo();
                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "BEGIN", GetMethodName() );

                // The request flag is OR-ed with the current run mode cast to CommandType. The
                // destination role is SchoolServer, and the payload is flagged as compressed JSON.
                // The command code depends on the name GetMethodName() returns here, so renaming
                // the method can change the code.
                CommandHeaderVer1 header = CommandHandlerBase.CreateHeader1( CommandType.Request | ( CommandType )this.RunMode, CommandCode.GetValue( GetMethodName() ), RunType.SchoolServer, CommandDataType.Json | CommandDataType.Compressed, true );
                // Recipients are resolved through the static CommandManager.Manager, not through
                // the manager passed to the constructor.
                header.AddUsers( CommandManager.Manager.GetAttendanceStudentNetCode( students ) );
                // The start command carries no data, only an empty string body; the header alone
                // identifies it.
                Command send_command = new Command( this, header, string.Empty );
                base.Send( send_command );
                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
            }
        }

        /// <summary>
        /// 画像データ送信コマンドを送信する
        /// </summary>
        /// <param name="index">画像Index</param>
        /// <param name="source">画像データ</param>
        /// <param name="students">相手先</param>
        public void SendDesktop( int index, object source, TabletUser[] students )
        {
            // Teacher-only, like StartDesktop.
            if ( RunType.Teacher == this.RunMode )
            {
                int serialNo = CommandHandlerBase.GetSerialNo();
                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "BEGIN", GetMethodName() );

                // Only a byte array is sent. A null source or any other type produces just the
                // BEGIN and END log lines and no command.
                if ( source is byte[] )
                {
                    // Unlike StartDesktop, the payload is flagged Binary rather than Compressed,
                    // and the last header argument is false.
                    CommandHeaderVer1 header = CommandHandlerBase.CreateHeader1( CommandType.Request | ( CommandType )this.RunMode, CommandCode.GetValue( GetMethodName() ), RunType.SchoolServer, CommandDataType.Json | CommandDataType.Binary, false );
                    header.AddUsers( CommandManager.Manager.GetAttendanceStudentNetCode( students ) );
                    using ( var ms = new MemoryStream() )
                    {
                        using ( var bson = new BsonWriter( ms ) )
                        {
                            // Writes the document {ix: index, i: image bytes}, which
                            // SendDesktopProc reads back by the same two keys.
                            bson.WriteStartObject();
                            bson.WritePropertyName( "ix" );
                            bson.WriteValue( index );
                            bson.WritePropertyName( "i" );
                            // Enumerable.ToArray makes a new copy of the array, so the BSON binary
                            // value is taken from that copy.
                            bson.WriteValue( ( ( byte[] )source ).ToArray() );
                            bson.WriteEndObject();
                        }
                        // The BsonWriter is disposed first so the finished document is in the
                        // stream. MemoryStream.ToArray still returns the written bytes after the
                        // stream has been closed.
                        Command send_command = new Command( this, header, ms.ToArray() );
                        base.Send( send_command );
                        // This clears only the local parameter; the caller's reference to the
                        // image is unaffected.
                        source = null;
                        ms.Dispose();
                    }
                }

                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
            }
        }

        /// <summary>
        /// 教材作業システムプロセス終了コマンドを送信する
        /// </summary>
        /// <param name="students">相手先</param>
        public void StopDesktop( TabletUser[] students )
        {
            if ( RunType.Teacher == this.RunMode )
            {
                int serialNo = CommandHandlerBase.GetSerialNo();
                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "BEGIN", GetMethodName() );

                CommandHeaderVer1 header = CommandHandlerBase.CreateHeader1( CommandType.Request | ( CommandType )this.RunMode, CommandCode.GetValue( GetMethodName() ), RunType.SchoolServer, CommandDataType.Json | CommandDataType.Compressed, true );
                header.AddUsers( CommandManager.Manager.GetAttendanceStudentNetCode( students ) );
                Command send_command = new Command( this, header, string.Empty );
                base.Send( send_command );
                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
            }
        }

        /// <summary>
        /// コンバートした画像を送信する
        /// </summary>
        public void SendImage( int target, int operation, int index, string guid, object source, bool block, TabletUser[] students = null )
        {
            // The serial number and the BEGIN log come before the role check, so every call is
            // logged, even in roles that send nothing.
            int serialNo = CommandHandlerBase.GetSerialNo();
            this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "BEGIN", GetMethodName() );

            // The teacher branch sends to SchoolServer with recipients and passes the caller's
            // block flag. The school-server branch sends to Teacher with no recipients and always
            // writes "lk" as false.
            if ( RunType.Teacher == this.RunMode )
            {
                // This header passes true as its last argument, unlike SendDesktop's false, while
                // keeping the same Json | Binary data type.
                CommandHeaderVer1 header = CommandHandlerBase.CreateHeader1( CommandType.Request | ( CommandType )this.RunMode, CommandCode.GetValue( GetMethodName() ), RunType.SchoolServer, CommandDataType.Json | CommandDataType.Binary, true );
                header.AddUsers( CommandManager.Manager.GetAttendanceStudentNetCode( students ) );
                // A string source is written as a BSON string and a byte array as BSON binary. Any
                // other type, including null, sends nothing and falls through to the final END
                // log.
                if ( source is string )
                {
                    // This stream is not wrapped in using; it is disposed by hand after ToArray
                    // and before Send.
                    var ms2 = new MemoryStream();
                    using ( var bson2 = new BsonWriter( ms2 ) )
                    {
                        // Key order is t, o, ix, g, lk, i. SendImageProc looks values up by name,
                        // so the order itself is not relied on.
                        bson2.WriteStartObject();
                        bson2.WritePropertyName( "t" );
                        bson2.WriteValue( target );
                        bson2.WritePropertyName( "o" );
                        bson2.WriteValue( operation );
                        bson2.WritePropertyName( "ix" );
                        bson2.WriteValue( index );
                        bson2.WritePropertyName( "g" );
                        bson2.WriteValue( guid );
                        bson2.WritePropertyName( "lk" );
                        bson2.WriteValue( block );
                        bson2.WritePropertyName( "i" );
                        bson2.WriteValue( source );
                        bson2.WriteEndObject();
                    }
                    Command send_command = new Command( this, header, ms2.ToArray() );
                    ms2.Dispose();
                    base.Send( send_command );
                    this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
                    // The string branch logs END itself and returns early; the byte-array branch
                    // instead reaches the shared END log at the bottom.
                    return;
                }
                else if ( source is byte[] )
                {
                    using ( var ms2 = new MemoryStream() )
                    {
                        using ( var bson2 = new BsonWriter( ms2 ) )
                        {
                            bson2.WriteStartObject();
                            bson2.WritePropertyName( "t" );
                            bson2.WriteValue( target );
                            bson2.WritePropertyName( "o" );
                            bson2.WriteValue( operation );
                            bson2.WritePropertyName( "ix" );
                            bson2.WriteValue( index );
                            bson2.WritePropertyName( "g" );
                            bson2.WriteValue( guid );
                            bson2.WritePropertyName( "lk" );
                            bson2.WriteValue( block );
                            bson2.WritePropertyName( "i" );
                            // The byte payload is copied with ToArray before it is written, as in
                            // SendDesktop.
                            bson2.WriteValue( ( ( byte[] )source ).ToArray() );
                            bson2.WriteEndObject();
                        }
                        Command send_command = new Command( this, header, ms2.ToArray() );
                        base.Send( send_command );
                        source = null;
                        ms2.Dispose();
                    }
                }
            }
            else if ( RunType.SchoolServer == this.RunMode )
            {
                // The reply direction goes to the teacher role. No AddUsers call follows, so the
                // header carries no student recipients.
                CommandHeaderVer1 header = CommandHandlerBase.CreateHeader1( CommandType.Request | ( CommandType )this.RunMode, CommandCode.GetValue( GetMethodName() ), RunType.Teacher, CommandDataType.Json | CommandDataType.Binary, true );
                if ( source is string )
                {
                    var ms2 = new MemoryStream();
                    using ( var bson2 = new BsonWriter( ms2 ) )
                    {
                        bson2.WriteStartObject();
                        bson2.WritePropertyName( "t" );
                        bson2.WriteValue( target );
                        bson2.WritePropertyName( "o" );
                        bson2.WriteValue( operation );
                        bson2.WritePropertyName( "ix" );
                        bson2.WriteValue( index );
                        bson2.WritePropertyName( "g" );
                        bson2.WriteValue( guid );
                        bson2.WritePropertyName( "lk" );
                        // From the school server, "lk" is fixed to false whatever block the caller
                        // passed.
                        bson2.WriteValue( false );
                        bson2.WritePropertyName( "i" );
                        bson2.WriteValue( source );
                        bson2.WriteEndObject();
                    }
                    Command send_command = new Command( this, header, ms2.ToArray() );
                    ms2.Dispose();
                    base.Send( send_command );
                    this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
                    return;
                }
                else if ( source is byte[] )
                {
                    using ( var ms2 = new MemoryStream() )
                    {
                        using ( var bson2 = new BsonWriter( ms2 ) )
                        {
                            bson2.WriteStartObject();
                            bson2.WritePropertyName( "t" );
                            bson2.WriteValue( target );
                            bson2.WritePropertyName( "o" );
                            bson2.WriteValue( operation );
                            bson2.WritePropertyName( "ix" );
                            bson2.WriteValue( index );
                            bson2.WritePropertyName( "g" );
                            bson2.WriteValue( guid );
                            bson2.WritePropertyName( "lk" );
                            bson2.WriteValue( false );
                            bson2.WritePropertyName( "i" );
                            bson2.WriteValue( ( ( byte[] )source ).ToArray() );
                            bson2.WriteEndObject();
                        }
                        Command send_command = new Command( this, header, ms2.ToArray() );
                        base.Send( send_command );
                        source = null;
                        ms2.Dispose();
                    }
                }
            }

            // Reached by the byte-array branches, by an unsupported source type, and by roles
            // other than teacher or school server.
            this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
        }

        /// <summary>
        /// 生徒デスクトップのサムネイル情報を変更する
        /// </summary>
        /// <param name="operation">生徒デスクトップ表示設定値</param>
        /// <param name="source">画像データ</param>
        public void ChangeStudentThumbnailInfo( int operation, object source )
        {
            // Only the school-server role sends thumbnail changes, and it sends them to Teacher.
            if ( RunType.SchoolServer == this.RunMode )
            {
                int serialNo = CommandHandlerBase.GetSerialNo();
                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "BEGIN", GetMethodName() );

                if ( source is byte[] )
                {
                    // No recipients are added; the header targets the teacher role only.
                    CommandHeaderVer1 header = CommandHandlerBase.CreateHeader1( CommandType.Request | ( CommandType )this.RunMode, CommandCode.GetValue( GetMethodName() ), RunType.Teacher, CommandDataType.Json | CommandDataType.Binary, false );
                    using ( var ms = new MemoryStream() )
                    {
                        using ( var bson = new BsonWriter( ms ) )
                        {
                            // Writes {o: operation, i: image bytes}, which
                            // ChangeStudentThumbnailInfoProc reads back.
                            bson.WriteStartObject();
                            bson.WritePropertyName( "o" );
                            bson.WriteValue( operation );
                            bson.WritePropertyName( "i" );
                            bson.WriteValue( ( ( byte[] )source ).ToArray() );
                            bson.WriteEndObject();
                        }
                        Command send_command = new Command( this, header, ms.ToArray() );
                        base.Send( send_command );
                        source = null;
                        ms.Dispose();
                    }
                }

                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
            }
        }
        /// <summary>
        /// 教材作業システムプロセス起動コマンドを受信する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void StartDesktopProc( object sender, ICommandEventArgs e )
        {
            // Only acted on in the school-server role; elsewhere the command is left unhandled.
            if ( RunType.SchoolServer == this.RunMode )
            {
                int serialNo = CommandHandlerBase.GetSerialNo();
                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "BEGIN", GetMethodName() );

                // The event carries no arguments; the event name alone tells "main" to start.
                Talk( "main", "StartDesktopReceived", this, null, GetMethodName() );
                e.Handled = true;

                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
            }
        }
        /// <summary>
        /// 画像データ送信コマンドを受信する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SendDesktopProc( object sender, ICommandEventArgs e )
        {
            if ( RunType.SchoolServer == this.RunMode )
            {
                int serialNo = CommandHandlerBase.GetSerialNo();
                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "BEGIN", GetMethodName() );

                // The decoded number arrives boxed as a long, so it is unboxed to long before
                // narrowing. A direct (int) cast would throw InvalidCastException. For example, a
                // boxed 3L becomes 3.
                int index = ( int )( long )e.GetJsonValue()[ "ix" ];
                byte[] bytes = e.GetJsonValue()[ "i" ] as byte[];
                // Without image bytes there is nothing to forward, so the method returns without
                // raising the event or writing the END log.
                if ( null == bytes )
                {
                    return;
                }
                // Listeners receive an object array in the order index, then bytes.
                Talk( "main", "SendDesktopReceived", this, new object[] { index, bytes }, GetMethodName() );
                e.Handled = true;

                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
            }
        }
        /// <summary>
        /// 教材作業システムプロセス終了コマンドを受信する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void StopDesktopProc( object sender, ICommandEventArgs e )
        {
            if ( RunType.SchoolServer == this.RunMode )
            {
                int serialNo = CommandHandlerBase.GetSerialNo();
                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "BEGIN", GetMethodName() );

                // Like StartDesktopProc, this raises an event with no arguments.
                Talk( "main", "StopDesktopReceived", this, null, GetMethodName() );
                e.Handled = true;

                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
            }
        }

        /// <summary>
        /// 画像送信要求を受け取る
        /// </summary>
        public void SendImageProc( object sender, ICommandEventArgs e )
        {
            // Handled in both roles, because SendImage can travel teacher to server and server to
            // teacher.
            if ( RunType.SchoolServer == this.RunMode ||
                 RunType.Teacher == this.RunMode )
            {
                int serialNo = CommandHandlerBase.GetSerialNo();
                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "BEGIN", GetMethodName() );

                // Each value falls back to the given default when it cannot be read; "g" is read
                // directly and becomes null if it is missing or not a string.
                int target = this.GetJsonValue<int>( e, "t", 0 );
                int operation = this.GetJsonValue<int>( e, "o", 0 );
                int index = this.GetJsonValue<int>( e, "ix", 0 );
                string guid = e.GetJsonValue()[ "g" ] as string;
                bool block = this.GetJsonValue<bool>( e, "lk", false );
                double x = 0;
                double y = 0;
                double width = 0;
                double height = 0;
                // Opacity starts at 1 so that an operation of 0 yields a fully opaque default.
                double opacity = 1d;
                double angle = 0;
                // Position, size, opacity and angle are read only for a non-zero operation. In
                // that case a missing "op" defaults to 0, not 1. Example: operation 0 gives
                // X=Y=Width=Height=0, Opacity=1, Angle=0, while operation 2 with no "op" key gives
                // Opacity=0.
                if ( operation != 0 )
                {
                    x = this.GetJsonValue<double>( e, "x", 0D );
                    y = this.GetJsonValue<double>( e, "y", 0D );
                    width = this.GetJsonValue<double>( e, "w", 0D );
                    height = this.GetJsonValue<double>( e, "h", 0D );
                    opacity = this.GetJsonValue<double>( e, "op", 0D );
                    angle = this.GetJsonValue<double>( e, "ag", 0D );
                }
                byte[] bytes = e.GetJsonValue()[ "i" ] as byte[];
                var actionInfo = new DigitalNoteObjectActionInfo()
                {
                    Id = guid,
                    X = x,
                    Y = y,
                    Width = width,
                    Height = height,
                    Opacity = opacity,
                    Angle = angle
                };
                // The event needs the sender's NetworkCode from a version-1 header; other header
                // types raise no event but are still marked handled.
                CommandHeaderVer1 header = e.Header as CommandHeaderVer1;
                if ( null != header )
                {
                    if ( null == bytes )
                    {
                        // A missing image is replaced with an empty array, so listeners always get
                        // a non-null byte[] in the last slot. The argument order is NetworkCode,
                        // target, operation, index, block, actionInfo, bytes.
                        Talk( "main", "SendImageReceived", this, new object[] { header.NetworkCode, target, operation, index, block, actionInfo, new byte[] { } }, GetMethodName() );
                    }
                    else
                    {
                        Talk( "main", "SendImageReceived", this, new object[] { header.NetworkCode, target, operation, index, block, actionInfo, bytes }, GetMethodName() );
                    }
                }
                e.Handled = true;

                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
            }
        }

        /// <summary>
        /// 生徒デスクトップのサムネイル情報を変更する受け取る
        /// </summary>
        public void ChangeStudentThumbnailInfoProc( object sender, ICommandEventArgs e )
        {
            // Thumbnail changes are consumed only in the teacher role, matching the
            // school-server-only sender.
            if ( RunType.Teacher == this.RunMode )
            {
                int serialNo = CommandHandlerBase.GetSerialNo();
                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "BEGIN", GetMethodName() );

                CommandHeaderVer1 header = e.Header as CommandHeaderVer1;
                if ( null != header )
                {
                    Hashtable table = e.GetJsonValue();
                    // Convert.ToInt32 accepts the boxed long the decoder produces and returns 0
                    // when "o" is absent.
                    int operation = Convert.ToInt32( table[ "o" ] );
                    byte[] bytes = e.GetJsonValue()[ "i" ] as byte[];
                    // Returns early without image bytes, skipping both the event and the handled
                    // flag.
                    if ( null == bytes )
                    {
                        return;
                    }
                    // The payload is passed as NetworkCode, operation, bytes, so "main" can tell
                    // which sender the thumbnail belongs to.
                    Talk( "main", "ChangeStudentThumbnailInfoReceived", this, new object[] { header.NetworkCode, operation, bytes }, GetMethodName() );
                }
                e.Handled = true;

                this.Debug( LogLevel.DEBUG, PREFIX, serialNo, "END", GetMethodName() );
            }
        }
    }
}
