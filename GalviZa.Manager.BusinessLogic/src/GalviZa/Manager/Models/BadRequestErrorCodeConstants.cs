/*
 * Holds the error code string for bad requests with no more specific cause.
 */
namespace GalviZa.Manager.Models
{
    public static class BadRequestErrorCodeConstants
    {
        public const string UnknownError = "UnknownError";
    }
}
