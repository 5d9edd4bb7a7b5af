// Stand-in for DotNetZip's Ionic.Zlib.GZipStream: hands on to the framework's System.IO.Compression.GZipStream.
using System;
using System.IO;

namespace Ionic.Zlib
{
    /// <summary>
    /// A gzip stream over another stream, taking the project's own CompressionMode and CompressionLevel
    /// (Ionic/Zlib/DeflateStream.cs). Closing it closes the inner stream.
    /// </summary>
    public class GZipStream : Stream
    {
        readonly System.IO.Compression.GZipStream inner;

        public GZipStream(Stream stream, CompressionMode mode)
            : this(stream, mode, CompressionLevel.Default)
        {
        }

        public GZipStream(Stream stream, CompressionMode mode, CompressionLevel level)
        {
            inner = mode == CompressionMode.Compress
                ? new System.IO.Compression.GZipStream(stream, ToFramework(level))
                : new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress);
        }

        /// <summary>
        /// Folds Ionic's levels into the framework's four, so Level1 through Level5 all compress as
        /// Fastest. In DotNetZip, each level has its own settings.
        /// </summary>
        static System.IO.Compression.CompressionLevel ToFramework(CompressionLevel level)
        {
            if (level == CompressionLevel.None) return System.IO.Compression.CompressionLevel.NoCompression;
            if (level <= CompressionLevel.Level5) return System.IO.Compression.CompressionLevel.Fastest;
            if (level < CompressionLevel.BestCompression) return System.IO.Compression.CompressionLevel.Optimal;
            return System.IO.Compression.CompressionLevel.SmallestSize;
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position
        {
            // Throws in this stub, whereas DotNetZip reports the bytes processed so far.
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
        public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
        public override void Flush() { inner.Flush(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
