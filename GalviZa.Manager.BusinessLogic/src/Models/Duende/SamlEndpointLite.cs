/*
 * Converts a SAML endpoint to and from a plain string and a binding type. The constructor keeps
 * the endpoint URI's original text, and ToEndpoint builds a new SamlEndpoint from those two
 * values.
 */
using Microsoft.AspNetCore.Http;
using Cydetra.AspNetCore.Authentication.Saml2p;

namespace GalviZa.Manager.BusinessLogic.Models.Duende;

public class SamlEndpointLite
{
    public SamlEndpointLite()
    {
    }
    
    public SamlEndpointLite(SamlEndpoint endpoint)
    {
        Endpoint = endpoint.Endpoint.OriginalString;
        BindingType = endpoint.BindingType;
    }

    public string Endpoint { get; set; }
    public SamlBindingTypes BindingType { get; set; }

    public SamlEndpoint ToEndpoint()
    {
        return new SamlEndpoint(Endpoint, BindingType);
    }
}
