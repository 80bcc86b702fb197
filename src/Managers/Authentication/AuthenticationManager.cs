/*
 * Checks a username and password against AppUser by hashing the given password and comparing it
 * with the stored hashes.
 */
using Dorrevio.Net.DataAccess;
using Dorrevio.Net.Managers.Security;
using Dorrevio.Net.Models.Security.Authentication;
using Dorrevio.Net.Utility;

namespace Dorrevio.Net.Managers.Authentication
{
    public interface IAuthenticationManager
    {
        AuthenticationResult? Authenticate(AppUserCredentials credentials);
    }

    public class AuthenticationManager : IAuthenticationManager
    {
        /// <summary>
        /// Checks the credentials against the AppUser table.
        /// </summary>
        public AuthenticationResult? Authenticate(AppUserCredentials credentials)
        {
            using (new ScopeLog())
            {
                // Several rows may share a username, so every stored hash for it is read.
                List<string> hashes = Database.Query(
                    "SELECT PasswordHash FROM AppUser WHERE Username = $p0",
                    reader => reader.GetString(0), credentials.Username);
                // Authenticated when any stored hash equals the computed one; an unknown user
                // gives an empty list and false, and the result itself is never null.
                return new AuthenticationResult
                {
                    IsAuthenticated = hashes.Contains(PasswordHash.Compute(credentials.Password))
                };
            }
        }
    }
}
