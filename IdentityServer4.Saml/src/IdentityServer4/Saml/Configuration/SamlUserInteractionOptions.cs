/*
 * Names the query parameter that carries the request ID, "requestId" by default.
 */
namespace IdentityServer4.Saml.Configuration
{
    public class SamlUserInteractionOptions
    {
        public string RequestIdParameter { get; set; } = "requestId";
    }
}
