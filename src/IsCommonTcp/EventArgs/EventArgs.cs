/*
 * Event argument types raised for TCP traffic, each derived from the empty abstract TcpEventArgs
 * so one handler signature can accept any of them. Apart from TcpAttendanceChangedEventArgs and
 * TcpDefaultEventArgs, every property is set only in its constructor and cannot change afterwards.
 * TcpDefaultEventArgs is the general carrier: a command code, a network code, an optional user id,
 * and either six untyped values or a key/value list, depending on which constructor is used.
 * TcpFileTransProgressEventArgs copies its fields from a FileTransProgressEventArgs when it is
 * built.
 */
using CHCommonTcp.Command;
using IsCommonData.Model;
using IsCommonPrint.Data;
using System;
using System.Collections.Generic;

namespace IsCommonTcp.EventArgs
{
	/// <summary>
	/// Adds no members; it exists only as the common base type for every event argument below.
	/// </summary>
	public abstract class TcpEventArgs : System.EventArgs { }

	/// <summary>
	/// コネクション回復
	/// </summary>
	public class TcpConnectionRecoveredEventArgs : TcpEventArgs { }

	/// <summary>
	/// デジタルノートの保存許可
	/// </summary>
	public class TcpDisitalNoteSaveEventArgs : TcpEventArgs
	{
		public bool EnableSavedNotePageOnly { get; private set; }

		public TcpDisitalNoteSaveEventArgs(bool enableSavedNotePageOnly)
		{
			EnableSavedNotePageOnly = enableSavedNotePageOnly;
		}
	}

	/// <summary>
	/// 配布ファイルの復旧
	/// </summary>
	public class TcpDistributionFileRecoveryEventArgs : TcpEventArgs
	{
		/// <summary>
		/// 復旧要求のファイルリスト
		/// </summary>
		public IEnumerable<DistributionFileHistory> RecoveryFiles { get; private set; }

		/// <summary>
		/// Stores the given sequence reference without copying it, so whoever enumerates
		/// RecoveryFiles sees a lazy or later-modified source as it is at that moment; null is
		/// stored as is.
		/// </summary>
		public TcpDistributionFileRecoveryEventArgs(IEnumerable<DistributionFileHistory> files)
		{
			RecoveryFiles = files;
		}
	}

	/// <summary>
	/// 出欠登録
	/// </summary>
	public class TcpAttendanceChangedEventArgs : TcpEventArgs
	{
		/// <summary>
		/// Only Cmd is fixed here; the network code, user id, address and login fields start at
		/// their defaults (0, false, null) and are filled through their public setters afterwards.
		/// </summary>
		public TcpAttendanceChangedEventArgs(uint cmd)
		{
			Cmd = cmd;
		}

		public uint Cmd { get; private set; }

		public byte NetworkCode { get; set; }

		public long SysUserId { get; set; }

		public string IPAddress { get; set; }

		public bool IsManualLogin { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

		public string StudentNumber { get; set; }

        public bool ReLogin { get; set; }
    }

	/// <summary>
	/// 動作命令
	/// </summary>
	public class TcpDefaultEventArgs : TcpEventArgs
	{
		/// <summary>
		/// Used for a bare command: Value1 to Value6 and PairList stay null and SysUserId stays 0.
		/// A call with just a command and a byte binds here rather than to the next overload,
		/// because C# prefers the candidate that leaves no optional parameter unfilled.
		/// </summary>
		public TcpDefaultEventArgs(uint cmd, byte code = 0)
		{
			Cmd = cmd;
			NetworkCode = code;
		}

		public TcpDefaultEventArgs(uint cmd, byte code, object value1 = null, object value2 = null, object value3 = null, object value4 = null, object value5 = null, object value6 = null)
		{
			Cmd = cmd;
			NetworkCode = code;
			Value1 = value1;
			Value2 = value2;
			Value3 = value3;
			Value4 = value4;
			Value5 = value5;
			Value6 = value6;
		}

		/// <summary>
		/// 通信のみなので NetworkCode は常に０
		/// </summary>
		public TcpDefaultEventArgs(uint cmd, long sysUserId, object value1 = null, object value2 = null, object value3 = null, object value4 = null, object value5 = null, object value6 = null)
		{
			// An int in the second position reaches this overload only when it is not a constant
			// that fits a byte: new TcpDefaultEventArgs(5, 3) binds to the byte overload, while an
			// int variable holding 3 converts only to long and lands here as a user id.
			Cmd = cmd;
			NetworkCode = 0;
			SysUserId = sysUserId;
			Value1 = value1;
			Value2 = value2;
			Value3 = value3;
			Value4 = value4;
			Value5 = value5;
			Value6 = value6;
		}

		/// <summary>
		/// The list reference is stored as given, and the six Value properties stay null.
		/// </summary>
		public TcpDefaultEventArgs(uint cmd, byte code, List<KeyValuePair<string, object>> pair)
		{
			Cmd = cmd;
			NetworkCode = code;
			PairList = pair;
		}

		public uint Cmd { get; private set; }

		/// <summary>
		/// Unlike Cmd, the network code and user id can be reassigned after construction.
		/// </summary>
		public byte NetworkCode { get; set; }

		public long SysUserId { get; set; }

		public object Value1 { get; private set; }

		public object Value2 { get; private set; }

		public object Value3 { get; private set; }

		public object Value4 { get; private set; }

		public object Value5 { get; private set; }

		public object Value6 { get; private set; }

		public List<KeyValuePair<string, object>> PairList { get; private set; }
	}

	/// <summary>
	/// デジタルノートの復旧
	/// </summary>
	public class TcpDigitalNoteRecoveryEventArgs : TcpEventArgs
	{
		public bool EnableSavedNotePageOnly { get; private set; }

		public TcpDigitalNoteRecoveryEventArgs(bool enableSavedNotePageOnly)
		{
			EnableSavedNotePageOnly = enableSavedNotePageOnly;
		}
	}

	/// <summary>
	/// デジタルノートファイル送信
	/// </summary>
	public class TcpDigitalNoteTransEventArgs : TcpEventArgs
	{
		public TcpTransFile TransFile { get; private set; }

		public TcpDigitalNoteTransEventArgs(TcpTransFile transFile)
		{
			TransFile = transFile;
		}
	}

	public class TcpFileTransProgressEventArgs : TcpEventArgs
	{
		public bool IsSend { get; private set; }

		public bool IsRecieve { get; private set; }

		public long SysUserId { get; private set; }

		public double Percent { get; private set; }

		public bool HasError { get; private set; }

		public CHCommonTcp.Model.FileTransInformation File { get; private set; }

		/// <summary>
		/// Takes a snapshot of the source's scalar fields at this moment; File refers to the same
		/// object, not a copy. A null argument throws NullReferenceException on the first read.
		/// </summary>
		public TcpFileTransProgressEventArgs(FileTransProgressEventArgs e)
		{
			IsSend = e.IsSend;
			IsRecieve = e.IsRecieve;
			SysUserId = e.SysUserId;
			Percent = e.Percent;
			HasError = e.HasError;
			File = e.File;
		}
	}

	/// <summary>
	/// 教材配付通知
	/// </summary>
	public class TcpMaterialInstructionEventArgs : TcpEventArgs
	{
		public TcpMaterialInstructionEventArgs(TeachingMaterial material)
		{
			Material = material;
		}

		public TeachingMaterial Material { get; private set; }
	}

	/// <summary>
	/// 印刷通知
	/// </summary>
	public class TcpPrintInstructionEventArgs : TcpEventArgs
	{
		public TcpPrintInstructionEventArgs(PrintOrder order)
		{
			Order = order;
		}

		public PrintOrder Order { get; private set; }
	}

	/// <summary>
	/// 管理対象ファイルの起動
	/// </summary>
	public class TcpRunManageFileEventArgs : TcpEventArgs
	{
		/// <summary>
		/// バーチャルファイルパスリスト
		/// </summary>
		public IEnumerable<string> VirtualFilePaths { get; private set; }

		public TcpRunManageFileEventArgs(IEnumerable<string> virtualFilePaths)
		{
			VirtualFilePaths = virtualFilePaths;
		}
	}

	public class TcpShowLockerEventArgs : TcpEventArgs
	{
		public string VirtualPath { get; private set; }

		public TcpShowLockerEventArgs(string virtualPath)
		{
			VirtualPath = virtualPath;
		}
	}

	/// <summary>
	/// ファイル送信
	/// </summary>
	public class TcpTransFileEventArgs : TcpEventArgs
	{
		public TcpTransFile TransFile { get; private set; }

		public IsCommonData.Const.FileManager.TcpTransMode TransMode { get; private set; }

		public TcpTransFileEventArgs(TcpTransFile transFile, IsCommonData.Const.FileManager.TcpTransMode transMode)
		{
			TransFile = transFile;
			TransMode = transMode;
		}
	}

	/// <summary>
	/// 配布ファイルレスポンス
	/// </summary>
	public class TcpTransFileResponseEventArgs : TcpEventArgs
	{
		public IsCommonData.Const.FileManager.TcpTransTarget TransTarget { get; private set; }

		public IsCommonData.Const.FileManager.TcpTransMode TransMode { get; private set; }

		public bool Completed { get; private set; }

		public TcpTransFileResponseEventArgs(IsCommonData.Const.FileManager.TcpTransTarget transTarget, IsCommonData.Const.FileManager.TcpTransMode transMode, bool completed)
		{
			TransTarget = transTarget;
			TransMode = transMode;
			Completed = completed;
		}
	}
}
