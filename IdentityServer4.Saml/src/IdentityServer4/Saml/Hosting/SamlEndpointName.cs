/*
 * Internal names for four SAML endpoints: metadata, SSO, SLO and SLO completion.
 */
namespace IdentityServer4.Saml.Hosting
{
    enum SamlEndpointName
    {
        Metadata,
        Saml2Sso,
        Saml2Slo,
        Saml2SloCompletion
    }
}
