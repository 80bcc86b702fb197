/*
 * Input and output of AuthenticationManager.Authenticate; the credential strings default to empty
 * rather than null.
 */
namespace Dorrevio.Net.Models.Security.Authentication
{
    public class AppUserCredentials
    {
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
    }

    public class AuthenticationResult
    {
        public bool IsAuthenticated { get; set; }
    }
}
