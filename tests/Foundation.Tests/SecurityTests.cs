/*
 * Covers password hashing with the migration of the older salted format, and the round trip
 * through the AES cryptographer together with the keyed SHA-256 hasher.
 */
using System.IO;
using System.Text;
using Xunit;
using Zentevik.iX.Security;

namespace Foundation.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void HashVerifyAndMigrateLegacyHash()
        {
            var hasher = new PasswordHasher();
            var hash = hasher.Hash("secret");
            Assert.True(hasher.Verify("secret", hash));
            Assert.False(hasher.Verify("wrong", hash));
            Assert.False(hasher.IsHashUpdateRequired(hash));

            // The older stored form is the hash followed by ":" and its salt. Verify accepts it
            // but reports that it needs updating, and Migrate rewrites it into a form that still
            // verifies.
            var legacy = new LegacyPasswordHasher().HashSha("secret", "salt") + ":salt";
            Assert.True(hasher.Verify("secret", legacy));
            Assert.True(hasher.IsHashUpdateRequired(legacy));

            var migrator = new LegacyPasswordMigrator();
            Assert.True(migrator.IsMigrationNeeded(legacy));
            var migrated = migrator.Migrate(legacy);
            Assert.False(migrator.IsMigrationNeeded(migrated));
            Assert.True(hasher.Verify("secret", migrated));
            Assert.False(hasher.Verify("wrong", migrated));
        }

        [Fact]
        public void AesRoundTripCarriesItsIvAndShaHashIsSalted()
        {
            var key = new byte[32];
            key[0] = 7;
            var crypto = new AesCryptographerFactory().Create(key);
            var plain = Encoding.UTF8.GetBytes("<PingRequest/>");
            var first = crypto.Encrypt(plain);
            // Two encryptions of the same bytes differ. Decrypt receives only the ciphertext
            // stream and the key, so the IV has to travel inside the encrypted output.
            Assert.NotEqual(first, crypto.Encrypt(plain));

            using (var input = new MemoryStream(first))
            using (var output = new MemoryStream())
            {
                crypto.Decrypt(input, output);
                Assert.Equal(plain, output.ToArray());
            }

            var data = Encoding.ASCII.GetBytes("CHALLENGE");
            // The hash is deterministic for one key and changes when the key changes.
            Assert.Equal(new Sha256Hasher(key).Hash(data), new Sha256Hasher(key).Hash(data));
            Assert.NotEqual(new Sha256Hasher(key).Hash(data), new Sha256Hasher(new byte[32]).Hash(data));
        }
    }
}
