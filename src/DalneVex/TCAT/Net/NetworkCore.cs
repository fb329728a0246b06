using System;
using System.Diagnostics;
using System.IO;

using DalneVex.TCAT.Commands;

namespace DalneVex.TCAT.Net
{
    /// <summary>
    /// Where the command framework meets the network: received commands come out of
    /// CommandReceived, sent ones go to the node's NetworkManagerBase. A frame on the wire is an
    /// Int32 length and the command's bytes.
    /// </summary>
    public static class NetworkCore
    {
        #region Event

        /// <summary>
        /// A command was received (e: ICommandEventArgs).
        /// </summary>
        public static event EventHandler CommandReceived;

        #endregion

        #region Property

        internal static NetworkManagerBase Manager { get; set; }

        #endregion

        #region Method

        internal static void Send(Command command)
        {
            var manager = Manager;
            if (manager == null)
            {
                Trace.TraceWarning("NetworkCore::Send() no network: CODE[0x{0:X8}] dropped.", command.Header.CommandCode);
                return;
            }
            manager.Send(command);
        }

        internal static void OnCommandReceived(object sender, Command command)
        {
            CommandReceived?.Invoke(sender, new CommandEventArgs(command));
        }

        internal static void Write(Stream stream, Command command)
        {
            var bytes = command.ToBytes();
            var frame = new byte[4 + bytes.Length];
            BitConverter.GetBytes(bytes.Length).CopyTo(frame, 0);
            bytes.CopyTo(frame, 4);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// The next command; null at the end of the stream.
        /// </summary>
        internal static Command Read(Stream stream)
        {
            var length = ReadBytes(stream, 4);
            if (length == null)
            {
                return null;
            }
            var bytes = ReadBytes(stream, BitConverter.ToInt32(length, 0));
            return (bytes == null) ? null : Command.FromBytes(bytes);
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(bytes, read, count - read);
                if (n == 0)
                {
                    return null;
                }
            }
            return bytes;
        }

        #endregion
    }
}
