using System;

namespace Zentevik.iX.Security
{
    /// <summary>
    ///     A stored legacy hash: either a SHA-256 hash "hexdigest:salt", or one migrated to BCrypt "bcrypt#salt".
    /// </summary>
    public class LegacyHash
    {
        public bool IsSha { get; set; }

        public bool IsMigrated { get; set; }

        /// <summary>The SHA-256 digest (hex) of a SHA hash, or the BCrypt part of a migrated hash.</summary>
        public string HashData { get; set; }

        public string Salt { get; set; }
    }

    /// <summary>
    ///     Reads a stored hash into its legacy parts.
    /// </summary>
    public class LegacyHashFactory
    {
        public virtual LegacyHash Create(string hash)
        {
            var result = new LegacyHash { HashData = hash };
            if (string.IsNullOrEmpty(hash))
            {
                return result;
            }

            var migratedAt = hash.LastIndexOf('#');
            if (hash.StartsWith("$2", StringComparison.Ordinal) && migratedAt > 0)
            {
                result.IsMigrated = true;
                result.HashData = hash.Substring(0, migratedAt);
                result.Salt = hash.Substring(migratedAt + 1);
                return result;
            }

            var saltAt = hash.IndexOf(':');
            if (saltAt == 64 && IsHex(hash.Substring(0, saltAt)))
            {
                result.IsSha = true;
                result.HashData = hash.Substring(0, saltAt);
                result.Salt = hash.Substring(saltAt + 1);
            }

            return result;
        }

        private static bool IsHex(string text)
        {
            foreach (var c in text)
            {
                if (!Uri.IsHexDigit(c))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
