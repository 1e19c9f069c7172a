/*
 * Wraps another stream and XORs every byte read or written with a repeating key, indexed by the
 * byte's absolute stream position. The caller's key is first mixed with a fixed key taken from
 * StringTable entry 0 using the same XOR routine. Since XOR undoes itself, bytes written at a
 * position read back unchanged at that position, and the static Crypt methods both encrypt and
 * decrypt. Seeking, length and flushing pass straight to the inner stream.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace Quatevia.Tools
{
    public class XorCryptStream : Stream
    {
        private static readonly byte[] _globalKey = Encoding.ASCII.GetBytes(StringTable.GetString(0));
        private Stream _stream;
        private byte[] _key;
        private Int32 _keyLength;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public XorCryptStream(Stream stream, byte[] key)
        {
            // The mixed key has the caller key's length; an empty caller key makes the later
            // modulo divide by zero.
            _key = Crypt(key, _globalKey);
            _keyLength = _key.Length;
            _stream = stream;
        }

        /// <summary>
        /// XORs each byte with the key repeated cyclically; example: a 3-byte key applies key[0],
        /// key[1], key[2], key[0] to the first four bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Crypt(byte[] data, byte[] key)
        {
            byte[] result = new byte[data.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = (byte)(data[i] ^ key[i % (key.Length)]);
            return result;
        }

        /// <summary>
        /// Works on UTF-16 code units, so the result may contain unprintable characters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Crypt(string data, string key)
        {
            char[] result = new char[data.Length];
            for (int i = 0; i < data.Length; i++)
                result[i] = (char)(data[i] ^ key[i % (key.Length)]);
            return new string(result);
        }

        #region Rewritting

        public override bool CanRead
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _stream.CanRead; }
        }

        public override bool CanSeek
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _stream.CanSeek; }
        }

        public override bool CanWrite
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _stream.CanWrite; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Flush()
        { _stream.Flush(); }

        public override long Length
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _stream.Length; }
        }

        public override long Position
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _stream.Position; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _stream.Position = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int Read(byte[] buffer, int offset, int count)
        {
            byte[] _buffer = new byte[count];
            // The position is taken before reading, so the key index follows the byte's place in
            // the inner stream rather than the buffer offset.
            long position = _stream.Position;
            int read = _stream.Read(_buffer, 0, count);
            for (int i = 0; i < read; i++)
                buffer[offset + i] = (byte)(_buffer[i] ^ _key[(i + position) % _keyLength]);
            return read;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] _buffer = new byte[count];
            for (int i = 0; i < count; i++)
                _buffer[i] = (byte)(buffer[offset + i] ^ _key[(i + this.Position) % _keyLength]);
            _stream.Write(_buffer, 0, count);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override long Seek(long offset, SeekOrigin origin)
        { return _stream.Seek(offset, origin); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetLength(long value)
        { _stream.SetLength(value); }
        #endregion
    }


}
