/*
 * Integer status codes with application-specific names; 413 and 599 fall in the standard 4xx and
 * 5xx HTTP ranges.
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    public static class CustomStatusCodes
    {
        public const int EnforcerCompilationError = 599;
        public const int ExpiredTokenRedirect = 413;
    }
}
