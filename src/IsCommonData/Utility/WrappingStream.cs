/*
 * Forwards each Stream member to an inner stream. On dispose it disposes that stream and drops the
 * reference to it. Afterwards the Can* properties report false, while the other members throw
 * NullReferenceException on the null field.
 */
using System.IO;

namespace IsCommonData.Utility
{
    /// <summary>
    /// A stream that wraps another and lets it go when disposed.
    /// </summary>
    public class WrappingStream : Stream
    {
        #region Constructor

        private Stream m_stream;

        public WrappingStream(Stream stream)
        {
            m_stream = stream;
        }

        #endregion

        #region Stream

        public override bool CanRead => m_stream != null && m_stream.CanRead;

        public override bool CanSeek => m_stream != null && m_stream.CanSeek;

        public override bool CanWrite => m_stream != null && m_stream.CanWrite;

        public override long Length => m_stream.Length;

        public override long Position
        {
            get => m_stream.Position;
            set => m_stream.Position = value;
        }

        public override void Flush() => m_stream.Flush();

        public override int Read(byte[] buffer, int offset, int count) => m_stream.Read(buffer, offset, count);

        public override long Seek(long offset, SeekOrigin origin) => m_stream.Seek(offset, origin);

        public override void SetLength(long value) => m_stream.SetLength(value);

        public override void Write(byte[] buffer, int offset, int count) => m_stream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            // The disposing check leaves the inner stream alone during finalization. The null
            // check makes a second Dispose do nothing.
            if (disposing && m_stream != null)
            {
                m_stream.Dispose();
                // Clearing the reference lets the inner stream be collected even while this
                // wrapper is still referenced.
                m_stream = null;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
