using System;

namespace MeltaTra.Client
{
    /// <summary>
    /// Read-only, forward-only content of one file revision, over the native stream handle that
    /// PCM_OpenStreamFileRev returns. This object owns the handle and closes it with
    /// PCM_CloseStream on Dispose, Close or finalization.
    /// </summary>
    public class FileRevStream : System.IO.Stream
    {
        private IntPtr m_hStream;

        internal FileRevStream(IntPtr hStream)
        {
            m_hStream = hStream;
        }

        ~FileRevStream()
        {
            Dispose(false);
        }

        /// <summary>
        /// The handle is zeroed after it is closed, so it is closed only once.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            if (m_hStream != IntPtr.Zero)
            {
                SDK.PCM_CloseStream(m_hStream);
                m_hStream = IntPtr.Zero;
            }
            base.Dispose(bDisposing);
        }

        /// <summary>
        /// Reads up to nCount bytes into abyBuffer from nOffset on, the offset being in the buffer as
        /// for any Stream. Returns 0 at the end, or once the stream is closed.
        /// </summary>
        public override int Read(byte[] abyBuffer, int nOffset, int nCount)
        {
            if (m_hStream == IntPtr.Zero || nCount == 0)
                return 0;

            // The stream handle has no connection, so there is no HandleExceptions here.
            return (int)SDK.PCM_ReadFromStream(m_hStream, abyBuffer, (uint)nOffset, (uint)nCount);
        }

        public override bool CanRead { get { return m_hStream != IntPtr.Zero; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        public override void Flush()
        {
        }
        public override long Seek(long nOffset, System.IO.SeekOrigin tOrigin)
        {
            throw new NotSupportedException();
        }
        public override void SetLength(long nLength)
        {
            throw new NotSupportedException();
        }
        public override void Write(byte[] abyBuffer, int nOffset, int nCount)
        {
            throw new NotSupportedException();
        }
    }
}
