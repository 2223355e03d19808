/*
 * Outcome of the identity server check: Success sets only Succeeded, while Failed clears it and
 * stores an optional error message, null by default.
 */
namespace GalviZa.Manager.UI.Models;

public class IdentityServerHealthCheckResult
{
    public bool   Succeeded { get; set; }
    public string Error { get; set; }

    public static IdentityServerHealthCheckResult Success()
    {
        return new IdentityServerHealthCheckResult
        {
            Succeeded = true
        };
    }

    public static IdentityServerHealthCheckResult Failed(string error = null)
    {
        return new IdentityServerHealthCheckResult
        {
            Succeeded = false,
            Error     = error
        };
    }
}
