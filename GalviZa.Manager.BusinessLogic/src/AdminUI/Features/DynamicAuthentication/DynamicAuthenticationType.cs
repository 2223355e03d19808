/*
 * Names the protocol of a dynamic authentication scheme: OIDC or SAML.
 */
namespace AdminUI.Features.DynamicAuthentication;
public enum DynamicAuthenticationType
{
    OIDC,
    SAML
}
