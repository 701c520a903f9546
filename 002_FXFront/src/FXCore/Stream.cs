/*
 * Reads big-endian unsigned bytes, 16-bit values and 32-bit values, returning null when too few
 * bytes remain. Peeking leaves the position unchanged. BinaryStream pulls data from a BinaryReader
 * through a 2048-byte sliding buffer. BufferedStream copies a fixed slice of a seekable stream
 * into memory at construction. Both measure offset from the start of their data and compare it
 * with the constructor's length to report endOfFile.
 */
using System.IO;

namespace FXCore
{
    public abstract class Stream
    {
        public bool closed { get; private set; }
        public virtual void close()
        {
            closed = true;
        }

        public readonly int length;

        /// <summary>
        /// Compares the read position with the declared length, not with how much the source
        /// actually holds.
        /// </summary>
        public bool endOfFile { get { return offset >= length; } }

        public abstract int offset { get; }

        public abstract int? readByte(bool peek = false);

        public int? peekByte()
        {
            return readByte(true);
        }

        public abstract int? readShort(bool peek = false);

        public int? peekShort()
        {
            return readShort(true);
        }

        public abstract int? readInt(bool peek = false);

        public int? peekInt()
        {
            return readInt(true);
        }

        protected Stream(int length)
        {
            this.length = length;
        }
    }

    public class BinaryStream : Stream
    {
        private BinaryReader reader;
        private byte[] buffer;
        private int bufferBase;
        private int bufferOffset;
        private int bufferSize;

        /// <summary>
        /// Makes sure size unread bytes are in the buffer. When too few remain, it moves the unread
        /// tail to the front, advances bufferBase by the consumed count and fills the free space
        /// from the reader. For example, with bufferSize 2048, bufferOffset 2046 and size 4, two
        /// bytes move to the front, bufferBase grows by 2046 and up to 2046 bytes are read after
        /// them. Returns false if fewer than size bytes are still available.
        /// </summary>
        private bool reserveBuffer(int size)
        {
            if (bufferOffset + size > bufferSize)
            {
                for (int i = bufferOffset; i < bufferSize; ++i)
                {
                    buffer[i - bufferOffset] = buffer[i];
                }
                bufferBase += bufferOffset;
                bufferSize -= bufferOffset;
                bufferOffset = 0;
                int readSize = reader.Read(buffer, bufferSize, buffer.Length - bufferSize);
                bufferSize += readSize;
                return size <= bufferSize;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// The absolute position is where the buffer starts in the source plus the position inside
        /// the buffer.
        /// </summary>
        public override int offset { get { return bufferBase + bufferOffset; } }

        public BinaryStream(BinaryReader reader, int length) : base(length)
        {
            this.reader = reader;
            buffer = new byte[2048];
            bufferBase = 0;
            bufferOffset = 0;
            bufferSize = 0;
            // Fills the buffer with up to 2048 bytes; the result is ignored, so a short source
            // just leaves the buffer partly filled.
            reserveBuffer(2048);
        }

        public override void close()
        {
            reader.Close();
            base.close();
        }

        public override int? readByte(bool peek = false)
        {
            if (bufferOffset + 1 > bufferSize && !reserveBuffer(1)) { return null; }
            Assert.Debug(bufferOffset + 1 <= bufferSize);
            byte value = buffer[bufferOffset];
            if (!peek) { ++bufferOffset; }
            return (int)value;
        }

        public override int? readShort(bool peek = false)
        {
            if (offset >= 4550)
            {
                Assert.Break();
            }
            if (bufferOffset + 2 > bufferSize && !reserveBuffer(2)) { return null; }
            Assert.Debug(bufferOffset + 2 <= bufferSize);
            // Big-endian, with the first byte as the high byte: 0x12 then 0x34 gives 0x1234, and
            // the result always lies in 0 to 65535.
            int value = ((buffer[bufferOffset] & 0xff) << 8) | (buffer[bufferOffset + 1] & 0xff);
            if (!peek) { bufferOffset += 2; }
            return value;
        }

        public override int? readInt(bool peek = false)
        {
            if (bufferOffset + 4 > bufferSize && !reserveBuffer(4)) { return null; }
            Assert.Debug(bufferOffset + 4 <= bufferSize);
            // Big-endian 32-bit: a first byte of 0x80 or above gives a negative int.
            int value = ((buffer[bufferOffset] & 0xff) << 24) | ((buffer[bufferOffset + 1] & 0xff) << 16) | ((buffer[bufferOffset + 2] & 0xff) << 8) | (buffer[bufferOffset + 3] & 0xff);
            if (!peek) { bufferOffset += 4; }
            return value;
        }
    }

    public class BufferedStream : Stream
    {
        private byte[] buffer;
        private int bufferOffset;
        private int bufferSize;

        public override int offset { get { return bufferOffset; } }

        /// <summary>
        /// Reads size bytes starting at offset in the given stream once, at construction. Both
        /// length and the readable end equal size, so offset counts from the start of the slice.
        /// </summary>
        public BufferedStream(System.IO.Stream stream, int offset, int size) : base(size)
        {
            buffer = new byte[size];
            bufferOffset = 0;
            bufferSize = size;
            stream.Seek(offset, System.IO.SeekOrigin.Begin);
            stream.Read(buffer, 0, size);
        }

        public override void close()
        {
            base.close();
        }

        public override int? readByte(bool peek = false)
        {
            // A read past the end of the slice returns null and does not move the position.
            if (bufferOffset + 1 <= bufferSize)
            {
                byte value = buffer[bufferOffset];
                if (!peek) { ++bufferOffset; }
                return (int)value;
            }
            else
            {
                return null;
            }
        }

        public override int? readShort(bool peek = false)
        {
            if (bufferOffset + 2 <= bufferSize)
            {
                int value = ((buffer[bufferOffset] & 0xff) << 8) | (buffer[bufferOffset + 1] & 0xff);
                if (!peek) { bufferOffset += 2; }
                return value;
            }
            else
            {
                return null;
            }
        }

        public override int? readInt(bool peek = false)
        {
            if (bufferOffset + 4 <= bufferSize)
            {
                int value = ((buffer[bufferOffset] & 0xff) << 24) | ((buffer[bufferOffset + 1] & 0xff) << 16) | ((buffer[bufferOffset + 2] & 0xff) << 8) | (buffer[bufferOffset + 3] & 0xff);
                if (!peek) { bufferOffset += 4; }
                return value;
            }
            else
            {
                return null;
            }
        }
    }
}
