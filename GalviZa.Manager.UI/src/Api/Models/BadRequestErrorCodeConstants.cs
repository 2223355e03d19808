/*
 * Holds error code strings for bad request responses; one is defined.
 */
namespace GalviZa.Manager.Api.Models
{
    public static class BadRequestErrorCodeConstants
    {
        public const string UnknownError = "UnknownError";
    }
}
