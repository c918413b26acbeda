namespace Zentevik.iX.Security
{
    /// <summary>
    ///     A class for hashing plaintext passwords and verify hashed ones.
    /// </summary>
    public class PasswordHasher
    {
        private readonly BCryptPasswordHasher _bCryptHasher;

        private readonly LegacyPasswordHasher _legacyHasher;

        internal PasswordHasher(BCryptPasswordHasher bCryptHasher, LegacyPasswordHasher legacyHasher)
        {
            _bCryptHasher = bCryptHasher;

            _legacyHasher = legacyHasher;
        }

        /// <summary>
        ///     Creates a new instance of <see cref="PasswordHasher" /> with the default hasher.
        /// </summary>
        public PasswordHasher() : this(new BCryptPasswordHasher(), new LegacyPasswordHasher())
        {
        }

        /// <summary>
        ///     Hashes the plaintext password.
        /// </summary>
        /// <param name="password">The plaintext password.</param>
        /// <returns>The hash of the password.</returns>
        public virtual string Hash(string password)
        {
            // New hashes are always BCrypt; the legacy hasher is only used to check old ones.
            return _bCryptHasher.Hash(password);
        }

        /// <summary>
        ///     Verifies a plaintext password against a hashed password.
        /// </summary>
        /// <param name="password">The plaintext password</param>
        /// <param name="hash">The hashed password</param>
        /// <returns>True if the password matches the hashed password, otherwise false.</returns>
        public virtual bool Verify(string password, string hash)
        {
            // The format is checked first because BCrypt cannot verify a legacy hash, so each hash
            // goes to exactly one verifier.
            if (_legacyHasher.IsLegacy(hash))
            {
                return _legacyHasher.Verify(password, hash);
            }

            return _bCryptHasher.Verify(password, hash);
        }

        /// <summary>
        ///     Returns if a hash is outdated and so needs to be updated.
        /// </summary>
        /// <param name="hash">The hashed password.</param>
        /// <returns>True if the hash needs an update, otherwise false.</returns>
        public virtual bool IsHashUpdateRequired(string hash)
        {
            // Any legacy hash is outdated. The || short-circuits, so BCrypt only inspects
            // non-legacy hashes for its own update rule.
            return _legacyHasher.IsLegacy(hash) || _bCryptHasher.IsHashUpdateRequired(hash);
        }
    }
}
