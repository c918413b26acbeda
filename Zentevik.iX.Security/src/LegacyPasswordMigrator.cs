namespace Zentevik.iX.Security
{
    /// <summary>
    ///     Checks if a password is saved as SHA to migrate it to BCrypt.
    /// </summary>
    public class LegacyPasswordMigrator
    {
        private readonly BCryptPasswordHasher _bCryptHasher;

        private readonly LegacyHashFactory _legacyHashFactory;

        internal LegacyPasswordMigrator(BCryptPasswordHasher bCryptHasher,
            LegacyHashFactory legacyHashFactory)
        {
            _bCryptHasher = bCryptHasher;

            _legacyHashFactory = legacyHashFactory;
        }

        /// <summary>
        ///     Creates a new instance of <see cref="LegacyPasswordMigrator" /> with the default hasher and legacy hash factory.
        /// </summary>
        public LegacyPasswordMigrator() : this(new BCryptPasswordHasher(), new LegacyHashFactory())
        {
        }

        /// <summary>
        ///     Determines if a migration of the given hash is needed.
        /// </summary>
        /// <param name="hash">The hash to be checked</param>
        /// <returns>True if a migration is needed, otherwise false.</returns>
        public virtual bool IsMigrationNeeded(string hash)
        {
            // Uses the same test as Migrate, so this is true exactly when Migrate would return a
            // different value.
            var legacyHash = _legacyHashFactory.Create(hash);
            return legacyHash.IsSha;
        }

        /// <summary>
        ///     Migrates the given hash to the new hashing algorithm.
        /// </summary>
        /// <param name="hash">The hash to be migrated</param>
        /// <returns>The migrated hash.</returns>
        public virtual string Migrate(string hash)
        {
            var legacyHash = _legacyHashFactory.Create(hash);
            if (legacyHash.IsSha)
            {
                // The plaintext is not available here, so BCrypt is applied to the stored SHA data
                // instead of the password.
                var bcryptHash = _bCryptHasher.Hash(legacyHash.HashData);
                // The result is the BCrypt hash, a '#', then the legacy salt, which the BCrypt
                // output alone does not carry.
                return bcryptHash + "#" + legacyHash.Salt;
            }

            // Hashes not recognised as SHA are returned unchanged.
            return hash;
        }
    }
}
