/*
 * AES encryption under the key held by an AesCryptographer, which the factory creates. Encrypt
 * returns one byte array: a newly generated IV followed by the ciphertext. Decrypt reads that IV
 * back from the start of a stream and decrypts the rest into another stream, so both sides share
 * one layout. Both rely on Aes.Create's default mode, CBC with PKCS7 padding.
 */
using System.IO;
using System.Security.Cryptography;

namespace Zentevik.iX.Security
{
    /// <summary>
    ///     Creates AES (CBC, PKCS7) cryptographers for a key.
    /// </summary>
    public class AesCryptographerFactory
    {
        public AesCryptographer Create(byte[] key)
        {
            return new AesCryptographer(key);
        }
    }

    /// <summary>
    ///     AES-CBC with a fresh IV per message; the IV travels in front of the ciphertext.
    /// </summary>
    public class AesCryptographer
    {
        private readonly byte[] _key;

        public AesCryptographer(byte[] key)
        {
            _key = key;
        }

        public byte[] Encrypt(byte[] plainBytes)
        {
            using (var aes = Aes.Create())
            {
                // The key must be a length AES accepts, 16, 24 or 32 bytes; any other length makes
                // setting Key throw.
                aes.Key = _key;
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    // The IV is written before the CryptoStream is opened, so it sits unencrypted
                    // at the front. With a 16-byte block, 5 plain bytes give 16 IV bytes plus one
                    // padded 16-byte block, 32 bytes in all.
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(plainBytes, 0, plainBytes.Length);
                        // FlushFinalBlock writes the padded last block before ToArray reads the
                        // buffer. Without it, the last block would be missing from the result.
                        crypto.FlushFinalBlock();
                        return output.ToArray();
                    }
                }
            }
        }

        public void Decrypt(Stream encrypted, Stream decrypted)
        {
            using (var aes = Aes.Create())
            {
                // BlockSize is in bits, so a 128-bit block gives a 16-byte IV.
                var iv = new byte[aes.BlockSize / 8];
                var read = 0;
                while (read < iv.Length)
                {
                    // Read may return fewer bytes than were asked for, so this loops until the
                    // whole IV is in.
                    var n = encrypted.Read(iv, read, iv.Length - read);
                    if (n == 0)
                    {
                        throw new CryptographicException("The message is shorter than its IV.");
                    }

                    read += n;
                }

                aes.Key = _key;
                aes.IV = iv;
                using (var crypto = new CryptoStream(encrypted, aes.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    // Disposing the CryptoStream also disposes the encrypted input stream. A wrong
                    // key or damaged data usually surfaces as a padding CryptographicException
                    // when the last block is read.
                    crypto.CopyTo(decrypted);
                }
            }
        }
    }
}
