/*
 * Error code strings for client id and name conflicts and quota limits; each value equals its
 * name.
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
