/*
 * A write-only stream that throws away the bytes written to it and only counts them. Length and
 * Position both report the total number of bytes written so far. Reading, seeking, setting
 * Position and resizing all throw NotSupportedException.
 */
using System;
using System.IO;

namespace TemplateObjet
{
    /// <summary>
    /// Flux qui ignore ce qu'on y écrit
    /// </summary>
    public class DummyStream : Stream
    {
        private long _Length;

        /// <summary>
        /// The buffer contents are ignored and only count is added, so writing 10 bytes and then 5
        /// bytes gives a Length of 15.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count) { _Length += count; }
        public override void Flush() { }
        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return _Length; } }
        public override long Position { get { return _Length; } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
