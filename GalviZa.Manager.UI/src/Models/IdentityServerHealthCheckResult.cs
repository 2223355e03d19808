/*
 * Result of probing the identity server: Success sets only the flag, and Failed leaves Error null
 * when no message is passed.
 */
namespace GalviZa.Manager.Models
{
    public class IdentityServerHealthCheckResult
    {
        public bool Succeeded { get; set; }

        public string Error { get; set; }

        public static IdentityServerHealthCheckResult Success() => new IdentityServerHealthCheckResult { Succeeded = true };

        public static IdentityServerHealthCheckResult Failed(string error = null) => new IdentityServerHealthCheckResult { Succeeded = false, Error = error };
    }
}
