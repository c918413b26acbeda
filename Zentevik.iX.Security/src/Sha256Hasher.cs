/*
 * Computes SHA-256 over the input with a fixed salt appended. The same bytes and salt always give
 * the same 32-byte hash.
 */
using System.Security.Cryptography;

namespace Zentevik.iX.Security
{
    /// <summary>
    ///     SHA-256 of the given bytes followed by a fixed salt.
    /// </summary>
    public class Sha256Hasher
    {
        private readonly byte[] _salt;

        public Sha256Hasher(byte[] salt)
        {
            // A null salt is replaced by an empty array, so Hash still works and then hashes the
            // input bytes alone.
            _salt = salt ?? new byte[0];
        }

        public byte[] Hash(byte[] bytes)
        {
            using (var sha = SHA256.Create())
            {
                // A null input throws here, at bytes.Length.
                var salted = new byte[bytes.Length + _salt.Length];
                bytes.CopyTo(salted, 0);
                _salt.CopyTo(salted, bytes.Length);
                return sha.ComputeHash(salted);
            }
        }
    }
}
