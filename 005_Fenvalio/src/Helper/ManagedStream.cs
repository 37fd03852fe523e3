/*
 * Exposes a byte array as a seekable read-only stream; Seek and Read move one shared position over
 * the array, which is kept by reference and never written to here.
 */
using System;
using System.IO;

namespace Fenvalio.Helper
{
    /// <summary>
    /// A stream wrapper class, always return false to requests to CanWrite
    /// </summary>
    public class ManagedStream : Stream
    {
        private long Pos;
        private byte[] s_;

        public ManagedStream(byte[] s)
        {
            s_ = s;
            Position = 0L;
        }

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => false;

        public override long Length => s_.Length;

        public override long Position { get => Pos; set => Pos = value; }

        public override void Flush()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whatever the origin, the result is clamped to the range 0 to Length. With Length 10,
        /// Seek(-3, End) gives 7, and a following Seek(5, Current) gives 12, clamped to 10.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    Position = offset;
                    break;
                case SeekOrigin.Current:
                    Position = Position + offset;
                    break;
                case SeekOrigin.End:
                    Position = Length + offset;
                    break;
            }

            if (Position > Length) Position = Length;
            if (Position < 0) Position = 0;
            return Position;
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns at most count bytes from the current position and 0 at the end; after that the
        /// array is kept, so Length, seeking and later reads still work.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            long nRemaining = 0;
            try
            {
                // Copies whatever remains when fewer than count bytes are left: with Length 10,
                // Position 7 and count 5, three bytes are copied, Position becomes 10 and 3 is
                // returned.
                nRemaining = Math.Min(count, Length - Position);
                Array.Copy(s_, Position, buffer, offset, nRemaining);
                if (nRemaining == 0)
                {
                    return 0;
                }

                Position = Position + nRemaining;
            }
            catch (Exception e)
            {
                // The array reference is dropped before rethrowing, so the stream cannot be read
                // after a failed copy.
                s_ = null;
                throw e;
            }

            return (int)nRemaining;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }
    }
}
