/*
 * Result of the UI check; the setters are private init, so instances come only from Success or
 * Failed.
 */
namespace GalviZa.Manager.Models
{
    public class UiHealthCheckResult
    {
        public bool Succeeded { get; private init; }

        public string Error { get; private init; }

        public static UiHealthCheckResult Success() => new UiHealthCheckResult { Succeeded = true };

        public static UiHealthCheckResult Failed(string error = null) => new UiHealthCheckResult { Succeeded = false, Error = error };
    }
}
