namespace Zentevik.iX.Security
{
    /// <summary>
    ///     Hashes and verifies passwords with BCrypt.
    /// </summary>
    public class BCryptPasswordHasher
    {
        /// <summary>
        ///     The BCrypt work factor of new hashes; a hash made with a lower one needs an update.
        /// </summary>
        public const int WorkFactor = 11;

        public virtual string Hash(string password)
        {
            return BCrypt.Net.BCrypt.HashPassword(password, WorkFactor);
        }

        public virtual bool Verify(string password, string hash)
        {
            try
            {
                return BCrypt.Net.BCrypt.Verify(password, hash);
            }
            catch (BCrypt.Net.SaltParseException)
            {
                return false;
            }
        }

        public virtual bool IsHashUpdateRequired(string hash)
        {
            return BCrypt.Net.BCrypt.PasswordNeedsRehash(hash, WorkFactor);
        }
    }
}
