using System.Security.Cryptography;
using System.Text;

namespace Dorrevio.Net.Managers.Security
{
    public static class PasswordHash
    {
        /// <summary>
        /// Lower-case hex SHA-256 of the UTF-8 password, as AppUser.PasswordHash holds it.
        /// Unsalted because the stored rows are: this program only reads AppUser, never writes it.
        /// </summary>
        public static string Compute(string password)
        {
            // The stored hash is compared by exact string equality, so the hex must stay
            // lower-case to match.
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        }
    }
}
