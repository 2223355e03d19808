/*
 * Client error codes as string constants, each value equal to its name, covering id or name
 * conflicts and a reached quota.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public static class ErrorCodeConstants
{
    public static class ClientErrors
    {
        public const string ClientIdConflict = "ClientIdConflict";
        public const string ClientNameConflict = "ClientNameConflict";
        public const string QuotaReached = "QuotaReached";
    }
}
