/*
 * Wraps RSACryptoServiceProvider to encrypt data of any length by cutting it into key-sized
 * chunks, encrypting each with PKCS#1 v1.5 padding, and placing the fixed-size ciphertext blocks
 * one after another. Init derives both block sizes from the key size, and every Encrypt and
 * Decrypt overload depends on them. The string overloads turn the UTF-16 text's ciphertext into
 * decimal byte values joined by a separator, and parse that form back. Decrypt(byte[]) treats
 * every block but the last as a full chunk and decrypts the last block first to learn the output
 * length.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace Quatevia.Tools
{
    public sealed class RSA
    {
        /// <summary>
        /// Holds a freshly generated key pair, or the key imported from XML by the second
        /// constructor.
        /// </summary>
        RSACryptoServiceProvider _rsaCryptoServiceProvider;
        Encoding ByteConverter;
        int encryptedBlockSize;
        /// <summary>
        /// Largest plaintext chunk one RSA block can carry with PKCS#1 v1.5 padding, which takes 11
        /// bytes.
        /// </summary>
        int encryptableBlockSize;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RSA()
        {
            _rsaCryptoServiceProvider = new RSACryptoServiceProvider();
            ByteConverter = new UnicodeEncoding();
            Init();
        }

        /// <summary>
        /// When the XML carries only public parameters, this instance can encrypt, but
        /// RSACryptoServiceProvider needs the private parameters to decrypt.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RSA(string xmlPublicKey)
        {
            _rsaCryptoServiceProvider = new RSACryptoServiceProvider();
            ByteConverter = new UnicodeEncoding();
            _rsaCryptoServiceProvider.FromXmlString(xmlPublicKey);
            Init();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Init()
        {
            // Example: a 1024-bit key gives 128-byte ciphertext blocks and 117-byte plaintext
            // chunks.
            encryptedBlockSize = _rsaCryptoServiceProvider.KeySize / 8;
            encryptableBlockSize = encryptedBlockSize - 11;
        }

        /// <summary>
        /// ToXmlString(false) exports only modulus and exponent, never the private parameters.
        /// </summary>
        public string PublicKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _rsaCryptoServiceProvider.ToXmlString(false); }
        }

        /// <summary>
        /// An empty input returns the same array instance rather than a copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Encrypt(byte[] data)
        {
			if(data.Length == 0)
				return data;
            // Rounds the chunk count up; 250 bytes with 117-byte chunks gives 3 chunks and a
            // 384-byte result.
            int loopCount = data.Length / encryptableBlockSize;
            if (data.Length % encryptableBlockSize > 0)
                loopCount++;

            byte[] result = new byte[encryptedBlockSize * loopCount];
            for (int i = 0; i < loopCount; i++)
            {
                int srcOffset = i * encryptableBlockSize;
                // GetByteArrayRange shortens the final chunk to the bytes that remain, so only
                // full-size chunks carry no spare room.
                byte[] encrypted = _rsaCryptoServiceProvider.Encrypt(Library.GetByteArrayRange(data, srcOffset, encryptableBlockSize), false);
                Library.CopyByteArray(encrypted, 0, result, i * encryptedBlockSize, encryptedBlockSize);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Encrypt(byte[] src, int srcOffset, int srcLength, byte[] dst)
        {
            if (src.Length == 0 || srcLength == 0 || _rsaCryptoServiceProvider == null)
                return 0;

            int loopCount = srcLength / encryptableBlockSize;
            if (srcLength % encryptableBlockSize > 0)
                loopCount++;

            int sizeOut = loopCount * encryptedBlockSize;
            if (dst.Length < sizeOut)
                throw new Exception(StringTable.GetString(226));

            int i = 0, srcOffsetCur = srcOffset, dstOffsetCur = 0;
            while (i < loopCount)
            {
                // The Math.Min caps the last chunk at the bytes left in the requested range, so
                // bytes after srcOffset + srcLength are never read.
                byte[] encrypted = _rsaCryptoServiceProvider.Encrypt(Library.GetByteArrayRange(src, srcOffsetCur, Math.Min(encryptableBlockSize, srcOffset + srcLength - srcOffsetCur)), false);
                Library.CopyByteArray(encrypted, 0, dst, dstOffsetCur, encryptedBlockSize);
                i++;
                srcOffsetCur += encryptableBlockSize;
                dstOffsetCur += encryptedBlockSize;
            }
            return sizeOut;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Decrypt(byte[] data)
        {
            if (data.Length == 0 || _rsaCryptoServiceProvider == null)
                return new byte[0];

            byte[] lastDecrypted = new byte[encryptableBlockSize];
            int sizeOfLastDecrypted = Decrypt(data, data.Length - encryptedBlockSize, encryptedBlockSize, lastDecrypted);

            // Example: 384 bytes are 3 blocks; if the last decrypts to 16 bytes, the result holds
            // 117 * 2 + 16 = 250 bytes.
            byte[] result = new byte[encryptableBlockSize * (data.Length / encryptedBlockSize - 1) + sizeOfLastDecrypted];
            Library.CopyByteArray(lastDecrypted, 0, result, result.Length - sizeOfLastDecrypted, sizeOfLastDecrypted);
            // Earlier blocks fill the result from index 0; with a single block this call gets
            // length 0 and returns at once.
            Decrypt(data, 0, data.Length - encryptedBlockSize, result);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Decrypt(byte[] src, int srcOffset, int srcLength, byte[] dst)
        {
            if (src.Length == 0 || srcLength == 0 || _rsaCryptoServiceProvider == null)
                return 0;

            // Input must be whole ciphertext blocks; any remainder throws before anything is
            // decrypted.
            if (srcLength % encryptedBlockSize > 0)
                throw new Exception(StringTable.GetString(430) + encryptedBlockSize.ToString() + StringTable.GetString(576));

            int sizeOut = 0;
            int stepNumber = srcLength / encryptedBlockSize;
            // One scratch block is reused for every step, since each step overwrites all of it.
            byte[] buffer = new byte[encryptedBlockSize];
            for (int i = 0; i < stepNumber; i++)
            {
                int currentSrcOffset = srcOffset + i * encryptedBlockSize;
                Library.CopyByteArray(src, currentSrcOffset, buffer, 0, encryptedBlockSize);
                byte[] decryptedArray = _rsaCryptoServiceProvider.Decrypt(buffer, false);
                // Plaintext chunks are packed end to end from dst index 0, and sizeOut counts
                // their real lengths.
                Library.CopyByteArray(decryptedArray, 0, dst, sizeOut, decryptedArray.Length);
                sizeOut += decryptedArray.Length;
            }
            return sizeOut;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Decrypt(string data)
        {
            if (data.Equals(string.Empty))
                return string.Empty;

            // Expects decimal byte values separated by backslashes; any piece that is not a number
            // from 0 to 255 throws with the class name.
            String[] stringData = data.Split('\\');
            if (stringData.Length > 0)
            {
                byte[] byteData = new byte[stringData.Length];
                for (int i = 0; i < stringData.Length; i++)
                {
                    if (!(Byte.TryParse(stringData[i], out byteData[i])))
                        throw new Exception(this.GetType().Name + StringTable.GetString(32));
                }
                // The plaintext bytes are read back as UTF-16, the encoding Encrypt(string) used.
                return ByteConverter.GetString(Decrypt(byteData));
            }
            return string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Encrypt(string data)
        {
            byte[] encryptedByteData = Encrypt(ByteConverter.GetBytes(data));
            StringBuilder stringData = new StringBuilder();
            for (int i = 0; i < encryptedByteData.Length; i++)
            {
                if (stringData.Length > 0)
                    stringData.Append(StringTable.GetString(220));
                stringData.Append(encryptedByteData[i].ToString());
            }
            return stringData.ToString();
        }
    }
}
