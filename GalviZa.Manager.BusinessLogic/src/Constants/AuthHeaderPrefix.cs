/*
 * Authorization header prefixes, each ending in a space so the token can be appended directly.
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    public static class AuthHeaderPrefix
    {
        public const string Bearer = "Bearer ";
        public const string DPoP = "DPoP ";
    }
}
