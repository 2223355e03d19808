/*
 * Lists four SAML message bindings; HttpPost is the zero value and therefore the default.
 */
namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public enum SamlBindingTypes
    {
        HttpPost,
        HttpRedirect,
        Soap,
        HttpArtifact
    }
}
