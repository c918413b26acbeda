/*
 * Provides static AES encryption, AES decryption and salted SHA-256 hashing over byte arrays. One
 * factory instance is shared by every call, and each Encrypt or Decrypt builds a fresh
 * cryptographer from the key passed in, so no key is kept between calls.
 */
using Zentevik.iX.Security;
using System.IO;

namespace CareEvent.EventCommunication
{
    public static class LegacyCryptoHelper
    {
        private static readonly AesCryptographerFactory _cryptoFactory = new AesCryptographerFactory();

        public static byte[] Encrypt(byte[] plainTextBytes, byte[] aesKey)
        {
            var crypto = _cryptoFactory.Create(aesKey);
            byte[] encMsg = crypto.Encrypt(plainTextBytes);
            
            return encMsg;
        }

        public static byte[] Decrypt(byte[] encryptedIVEncodedBytes, int startIndex, int length, byte[] aesKey)
        {
            var crypto = _cryptoFactory.Create(aesKey);
            // Only bytes startIndex through startIndex + length − 1 are decrypted; MemoryStream
            // throws if that range runs past the array.
            using (var decryptorMemoryStream = new MemoryStream(encryptedIVEncodedBytes, startIndex, length))
            using (var decryptedDataMemoryStream = new MemoryStream())
            {
                crypto.Decrypt(decryptorMemoryStream, decryptedDataMemoryStream);
                return decryptedDataMemoryStream.ToArray();
            }
        }

        public static byte[] Hash(byte[] originalBytes, byte[] saltBytes)
        {
            var hashAlgorithm = new Sha256Hasher(saltBytes);

            return hashAlgorithm.Hash(originalBytes);
        }
    }
}
