/*
 * Outcome of the UI check, built through Success or Failed; Failed keeps an optional error text,
 * null by default.
 */
namespace GalviZa.Manager.UI.Models;

public class UiHealthCheckResult
{
    public bool   Succeeded { get; set; }
    public string Error { get; set; }

    public static UiHealthCheckResult Success()
    {
        return new UiHealthCheckResult
        {
            Succeeded = true
        };
    }

    public static UiHealthCheckResult Failed(string error = null)
    {
        return new UiHealthCheckResult
        {
            Succeeded = false,
            Error     = error
        };
    }
}
