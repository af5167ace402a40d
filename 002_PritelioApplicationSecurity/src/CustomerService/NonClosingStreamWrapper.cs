using System.IO;

namespace Pritelio.CustomerService.Reporting
{
    /// <summary>
    /// Passes everything to the inner stream but Close and Dispose, which leave it open.
    /// </summary>
    public class NonClosingStreamWrapper : Stream
    {
        /// <summary>
        /// The wrapper never owns this stream; whoever passed it in still closes it.
        /// </summary>
        private readonly Stream inner;

        public NonClosingStreamWrapper(Stream inner)
        {
            this.inner = inner;
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return inner.CanSeek; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override long Length { get { return inner.Length; } }

        public override long Position
        {
            get { return inner.Position; }
            set { inner.Position = value; }
        }

        public override void Flush()
        {
            inner.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            inner.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.Write(buffer, offset, count);
        }

        /// <summary>
        /// Stream.Close calls Dispose(true), which lands here, so neither Close nor Dispose reaches
        /// the inner stream, e.g. when a CryptoStream disposes this wrapper.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The inner stream stays open; what was written is flushed to it.
            if (disposing)
                inner.Flush();
            base.Dispose(disposing);
        }
    }
}
