/*
 * Checks with xUnit that each cipher gives back its input. It covers RSA through public-key
 * copies, block-sized output and byte ranges, the backslash-joined decimal text form of RSA and
 * Rijndael, Rijndael rebuilt from exported key bytes, and XorCryptStream as a stream and as static
 * Crypt calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Quatevia.Tools.Tests
{
    public class CryptTests
    {
        /// <summary>
        /// Values wrap past 255 through the byte cast: for example, index 40 gives 281, which is
        /// stored as 25.
        /// </summary>
        static byte[] Bytes(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 1)).ToArray();
        }

        [Fact]
        public void RsaPublicKeyEncryptsForTheKeysOwnerAlone()
        {
            RSA rsa = new RSA();
            // The public key text must not carry a <D> element, which holds the private exponent
            // in the XML RSA key format.
            Assert.DoesNotContain("<D>", rsa.PublicKey);
            byte[] data = Bytes(300);
            byte[] encrypted = new RSA(rsa.PublicKey).Encrypt(data);
            // 300 input bytes are expected to become three 128-byte blocks, and the range checks
            // below expect 200 bytes to give two blocks and 50 bytes to give one.
            Assert.Equal(3 * 128, encrypted.Length);
            Assert.Equal(data, rsa.Decrypt(encrypted));
            Assert.Empty(rsa.Encrypt(new byte[0]));
        }

        [Fact]
        public void RsaEncryptsAndDecryptsRangesIntoBuffers()
        {
            RSA rsa = new RSA();
            byte[] src = Bytes(200);
            byte[] dst = new byte[256];
            Assert.Equal(256, rsa.Encrypt(src, 0, 200, dst));
            byte[] decrypted = new byte[200];
            Assert.Equal(200, rsa.Decrypt(dst, 0, 256, decrypted));
            Assert.Equal(src, decrypted);

            Assert.Equal(128, rsa.Encrypt(src, 150, 50, dst));
            Assert.Equal(src.Skip(150).Take(50).ToArray(), rsa.Decrypt(dst.Take(128).ToArray()));

            // The 255-byte destination is one byte short of the 256 bytes the call writes, so the
            // call must throw.
            Assert.ThrowsAny<Exception>(() => rsa.Encrypt(src, 0, 200, new byte[255]));
            // 100 is not a whole number of 128-byte blocks, so decrypting that length must throw.
            Assert.ThrowsAny<Exception>(() => rsa.Decrypt(dst, 0, 100, decrypted));
        }

        [Fact]
        public void TextFormIsTheDecimalBytesOfTheCipher()
        {
            RSA rsa = new RSA();
            byte[] cipher = rsa.Encrypt(Encoding.Unicode.GetBytes("hello"));
            // The cipher bytes, written as decimals joined by backslashes, decrypt straight back
            // to the UTF-16 text.
            Assert.Equal("hello", rsa.Decrypt(string.Join("\\", cipher)));
            Assert.ThrowsAny<Exception>(() => rsa.Decrypt("12\\x\\7"));

            Rijndael rijndael = new Rijndael();
            cipher = rijndael.Encrypt(Encoding.Unicode.GetBytes("hello"));
            Assert.Equal("hello", rijndael.Decrypt(string.Join("\\", cipher)));
            Assert.ThrowsAny<Exception>(() => rijndael.Decrypt("12\\300"));
            // Only the first and last numbers are compared. This holds only if Encrypt(string)
            // encodes as UTF-16 and this instance gives the same cipher for the same input each
            // time.
            string text = rijndael.Encrypt("hello");
            Assert.StartsWith(cipher[0].ToString(), text);
            Assert.EndsWith(cipher[cipher.Length - 1].ToString(), text);
        }

        [Fact]
        public void RijndaelKeysAsBytesDecryptExactlyWhatWasEncrypted()
        {
            Rijndael first = new Rijndael();
            byte[] keys = first.UsedKeys;
            Rijndael second = new Rijndael(keys);
            foreach (int length in new[] { 0, 5, 16, 100 })
            {
                byte[] data = Bytes(length);
                Assert.Equal(data, second.Decrypt(first.Encrypt(data)));
            }
        }

        [Fact]
        public void XorCryptStreamStoresChangedBytesAndReadsThemBack()
        {
            byte[] key = { 3, 1, 4, 1, 5 };
            byte[] data = Bytes(23);
            MemoryStream memory = new MemoryStream();
            new XorCryptStream(memory, key).Write(data, 0, data.Length);
            Assert.NotEqual(data, memory.ToArray());

            XorCryptStream reader = new XorCryptStream(memory, key);
            reader.Position = 0;
            byte[] read = new byte[data.Length];
            Assert.Equal(data.Length, reader.Read(read, 0, read.Length));
            Assert.Equal(data, read);

            // 7 is not a multiple of the key length 5, so these bytes match only if the key lines
            // up with each byte's place in the stream rather than restarting at each Read.
            reader.Position = 7;
            read = new byte[10];
            Assert.Equal(10, reader.Read(read, 0, 10));
            Assert.Equal(data.Skip(7).Take(10).ToArray(), read);
        }

        [Fact]
        public void XorCryptTwiceGivesTheInputBack()
        {
            byte[] data = Bytes(11);
            byte[] key = { 9, 8, 7 };
            Assert.Equal(data, XorCryptStream.Crypt(XorCryptStream.Crypt(data, key), key));
            Assert.Equal("some text", XorCryptStream.Crypt(XorCryptStream.Crypt("some text", "key"), "key"));
        }
    }
}
