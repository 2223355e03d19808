/*
 * Extends the wizard client with three SAML endpoints, each paired with a binding type string and
 * an integer index. The constructor sets ClientType to Saml, so callers need not set it.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Models.Clients;

public class NewSamlWizardClient : NewGenericWizardClient
{
    public string ACSEndpoint { get; set; }
    public string SLOEndpoint { get; set; }
    public string ARSEndpoint { get; set; }
    
    public string ACSBindingType { get; set; }
    public string SLOBindingType { get; set; }
    public string ARSBindingType { get; set; }
    
    public int ACSEndpointIndex { get; set; }
    public int SLOEndpointIndex { get; set; }
    public int ARSEndpointIndex { get; set; }

    public NewSamlWizardClient()
    {
        ClientType = GenericClientType.Saml;
    }
}
