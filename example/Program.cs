/*
 * Runs each cipher once on one UTF-8 sentence and prints what comes back. RSA decrypts what a
 * public-key-only copy encrypted, Rijndael is rebuilt from the first instance's key bytes, and
 * XorCryptStream writes through one stream over a MemoryStream and reads back through another.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Quatevia.Tools.Example
{
    public static class Program
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Main()
        {
            Console.WriteLine("Windows version: " + Library.GetSystemVersion());
            byte[] text = Encoding.UTF8.GetBytes("A text to keep secret.");

            RSA rsa = new RSA();
            byte[] rsaEncrypted = new RSA(rsa.PublicKey).Encrypt(text);
            Console.WriteLine("RSA: " + Encoding.UTF8.GetString(rsa.Decrypt(rsaEncrypted)));

            Rijndael rijndael = new Rijndael();
            byte[] keys = rijndael.UsedKeys;
            byte[] rijndaelEncrypted = rijndael.Encrypt(text);
            Console.WriteLine("Rijndael: " + Encoding.UTF8.GetString(new Rijndael(keys).Decrypt(rijndaelEncrypted)));

            byte[] key = Encoding.ASCII.GetBytes("stream key");
            MemoryStream memory = new MemoryStream();
            new XorCryptStream(memory, key).Write(text, 0, text.Length);
            XorCryptStream reader = new XorCryptStream(memory, key);
            // The write left the shared MemoryStream at its end, so the reader must rewind before
            // it reads.
            reader.Position = 0;
            byte[] read = new byte[text.Length];
            reader.Read(read, 0, read.Length);
            Console.WriteLine("XorCryptStream: " + Encoding.UTF8.GetString(read));
        }
    }
}
