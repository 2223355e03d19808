/*
 * Authentication scheme names. Two use nameof and so equal their identifiers; Introspection is
 * lowercase, and DPoPScheme holds "DPoP".
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    public static class AuthSchemes
    {
        public const string BearerOrCookie = nameof(BearerOrCookie);
        public const string OpenIdOrJwt = nameof(OpenIdOrJwt);
        public const string Introspection = "introspection";
        public const string DPoPScheme = "DPoP";
    }
}
