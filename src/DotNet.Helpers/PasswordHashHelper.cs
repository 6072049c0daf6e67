/*
 * New hashes come from CalculateHash with a fresh random salt. VerifyAsync picks its check with
 * IsSalted: it hands unsalted hashes to the injected MD5 helper, and otherwise derives
 * PBKDF2-SHA256 again from the stored salt. Both paths compare in fixed time.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace DotNet.Helpers
{
    /// <summary>
    /// Password hashes are salted PBKDF2, kept as "salt:hash" in Base64. A hash without the
    /// separator is an older unsalted MD5 hash, which is still accepted.
    /// </summary>
    public class PasswordHashHelper
    {
        private const int SaltSize = 16;
        private const int HashSize = 32;
        private const int Iterations = 100000;
        private readonly Md5HashHelper _md5Hash;

        public PasswordHashHelper(Md5HashHelper md5Hash)
        {
            _md5Hash = md5Hash;
        }

        public string CalculateHash(string password)
        {
            // 16 random bytes give a 24-character Base64 salt and the 32-byte hash gives 44
            // characters, so a stored value is 69 characters long.
            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(Derive(password, salt));
        }

        public bool IsSalted(string hash)
        {
            return hash != null && hash.Contains(':');
        }

        public async Task<bool> VerifyAsync(string password, string hash)
        {
            // A null password or hash fails verification instead of throwing.
            if (password == null || hash == null)
            {
                return false;
            }

            if (!IsSalted(hash))
            {
                var md5 = await _md5Hash.CalculateHashAsync(password);
                return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(md5), Encoding.UTF8.GetBytes(hash));
            }

            // Invalid Base64 in either part makes Convert.FromBase64String throw a FormatException
            // rather than return false.
            var parts = hash.Split(':');
            return CryptographicOperations.FixedTimeEquals(
                Derive(password, Convert.FromBase64String(parts[0])),
                Convert.FromBase64String(parts[1]));
        }

        private static byte[] Derive(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        }
    }
}
