/*
 * Result of the API health check; Success records whether the API reported itself as community,
 * while Failed always clears that flag and carries an optional error text.
 */
namespace GalviZa.Manager.UI.Models;

public class ApiHealthCheckResult
{
    public bool   Succeeded   { get; set; }
    public bool   IsCommunity { get; set; }
    public string Error       { get; set; }

    public static ApiHealthCheckResult Success(bool isCommunity)
    {
        return new ApiHealthCheckResult
        {
            Succeeded   = true,
            IsCommunity = isCommunity
        };
    }

    public static ApiHealthCheckResult Failed(string error = null)
    {
        return new ApiHealthCheckResult
        {
            Succeeded   = false,
            IsCommunity = false,
            Error       = error
        };
    }
}
