/*
 * Performs symmetric encryption with a key and IV held by the nested Keys class, streaming data
 * through CryptoStream into memory. A Keys object either generates a random key and IV or is
 * filled from one byte array laid out as key followed by IV, and converts implicitly to and from
 * that array. Every Encrypt and Decrypt call builds its transform from the current Keys, so
 * replacing UsedKeys affects later calls. The string overloads use UTF-16 text and decimal byte
 * values joined by a separator.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace Quatevia.Tools
{
    public sealed class Rijndael
    {
        Encoding ByteConverter;
		Keys _keys;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rijndael()
        {
            ByteConverter = new UnicodeEncoding();
			// The parameterless constructor creates fresh random keys; read UsedKeys, or convert
			// it to byte[], to keep them for decryption.
			_keys = new Keys();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Rijndael(Keys keys)
        {
            ByteConverter = new UnicodeEncoding();			
			_keys = keys;
        }

        public Keys UsedKeys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _keys; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _keys = value; }
        }

        /// <summary>
        /// FlushFinalBlock writes the padded last block into output before ToArray reads it;
        /// without it the trailing block would be missing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Encrypt(byte[] data)
        {
            using ICryptoTransform encryptor = _keys.RijndaelManaged.CreateEncryptor(_keys.RijndaelManaged.Key, _keys.RijndaelManaged.IV);
            MemoryStream output = new MemoryStream();
            using CryptoStream cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(data, 0, data.Length);
            cryptoStream.FlushFinalBlock();
            return output.ToArray();
        }

        /// <summary>
        /// CopyTo drains the CryptoStream, which removes the padding when it reaches the final
        /// block; a wrong key or altered data can throw at that point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Decrypt(byte[] data)
        {
            using ICryptoTransform decryptor = _keys.RijndaelManaged.CreateDecryptor(_keys.RijndaelManaged.Key, _keys.RijndaelManaged.IV);
            MemoryStream input = new MemoryStream(data);
            using CryptoStream cryptoStream = new CryptoStream(input, decryptor, CryptoStreamMode.Read);
            MemoryStream output = new MemoryStream();
            cryptoStream.CopyTo(output);
            return output.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Decrypt(string data)
        {
            // An empty string splits into one empty piece, which fails TryParse and throws,
            // whereas RSA.Decrypt(string) returns an empty string for empty input.
            String[] stringData = data.Split('\\');
            if (stringData.Length > 0)
            {
                byte[] buffer = new byte[stringData.Length];
                for (int i = 0; i < stringData.Length; i++)
                {
                    if (!(Byte.TryParse(stringData[i], out buffer[i])))
                        throw new Exception(this.GetType().Name + StringTable.GetString(32));
                }
                return ByteConverter.GetString(Decrypt(buffer));
            }
            return string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Encrypt(string data)
        {
			byte[] encrypted = Encrypt(ByteConverter.GetBytes(data));
            StringBuilder sb = new StringBuilder();
			for(int i = 0; i< encrypted.Length; i++)
            {
                if (sb.Length > 0)
                    sb.Append(StringTable.GetString(220));
                sb.Append(encrypted[i].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Holds the RijndaelManaged instance whose Key and IV both directions use; its byte form
        /// is the key followed by the IV.
        /// </summary>
        public sealed class Keys
        {
            System.Security.Cryptography.RijndaelManaged _rijndaelManaged;
            internal System.Security.Cryptography.RijndaelManaged RijndaelManaged
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _rijndaelManaged; }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Keys()
            {
                _rijndaelManaged = new System.Security.Cryptography.RijndaelManaged();
                _rijndaelManaged.GenerateKey();
                _rijndaelManaged.GenerateIV();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Keys(byte[] key)
            {
                _rijndaelManaged = new System.Security.Cryptography.RijndaelManaged();
                // The buffers take their lengths from the instance's current Key and IV, so the
                // expected input length follows its default key and block sizes.
                byte[] buffer = new byte[_rijndaelManaged.Key.Length];
                for (int i = 0; i < _rijndaelManaged.Key.Length; i++)
                    buffer[i] = key[i];
                _rijndaelManaged.Key = buffer;

                buffer = new byte[_rijndaelManaged.IV.Length];
                for (int i = 0; i < _rijndaelManaged.IV.Length; i++)
                    buffer[i] = key[_rijndaelManaged.Key.Length + i];
                _rijndaelManaged.IV = buffer;
            }
            /// <summary>
            /// Example: a 32-byte key and a 16-byte IV give 48.
            /// </summary>
            public int Size
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return _rijndaelManaged.Key.Length + _rijndaelManaged.IV.Length; }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator Keys(byte[] key)
            {
                return new Keys(key);
            }

            /// <summary>
            /// Produces the layout the byte[] constructor reads, so converting to byte[] and back
            /// restores the same key and IV.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static implicit operator byte[](Keys key)
            {
                byte[] keyBytes = new byte[key.Size];
                key._rijndaelManaged.Key.CopyTo(keyBytes, 0);
                key._rijndaelManaged.IV.CopyTo(keyBytes, key._rijndaelManaged.Key.Length);
                return keyBytes;
            }
        }
    }
}
