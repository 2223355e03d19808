/*
 * Parsed secret type names. Three equal their identifiers through nameof, while JwtBearer holds
 * the OAuth client assertion type URN.
 */
namespace GalviZa.Manager.BusinessLogic.Constants
{
    public static class ParsedSecretTypes
    {
        public const string NoSecret = nameof(NoSecret);
        public const string SharedSecret = nameof(SharedSecret);
        public const string X509Certificate = nameof(X509Certificate);
        public const string JwtBearer = "urn:ietf:params:oauth:client-assertion-type:jwt-bearer";
    }
}
