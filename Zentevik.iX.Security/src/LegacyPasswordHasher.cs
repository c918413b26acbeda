using System;
using System.Text;

namespace Zentevik.iX.Security
{
    /// <summary>
    ///     Verifies passwords against legacy hashes: salted SHA-256 ones and those migrated to BCrypt by
    ///     <see cref="LegacyPasswordMigrator" />.
    /// </summary>
    public class LegacyPasswordHasher
    {
        private readonly LegacyHashFactory _legacyHashFactory = new LegacyHashFactory();

        private readonly BCryptPasswordHasher _bCryptHasher = new BCryptPasswordHasher();

        /// <summary>
        ///     The SHA-256 digest (lowercase hex) of the password followed by the salt.
        /// </summary>
        public virtual string HashSha(string password, string salt)
        {
            var digest = new Sha256Hasher(Encoding.UTF8.GetBytes(salt ?? string.Empty)).Hash(Encoding.UTF8.GetBytes(password ?? string.Empty));
            return BitConverter.ToString(digest).Replace("-", string.Empty).ToLowerInvariant();
        }

        public virtual bool IsLegacy(string hash)
        {
            var legacyHash = _legacyHashFactory.Create(hash);
            return legacyHash.IsSha || legacyHash.IsMigrated;
        }

        public virtual bool Verify(string password, string hash)
        {
            var legacyHash = _legacyHashFactory.Create(hash);
            if (legacyHash.IsSha)
            {
                return string.Equals(HashSha(password, legacyHash.Salt), legacyHash.HashData, StringComparison.OrdinalIgnoreCase);
            }

            return legacyHash.IsMigrated && _bCryptHasher.Verify(HashSha(password, legacyHash.Salt), legacyHash.HashData);
        }
    }
}
