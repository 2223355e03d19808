using Cydetra.Saml.Models;

namespace Cydetra.Saml.Services;

public interface ISamlEndpointService
{
    /// <summary>
    /// Picks the single logout endpoint to reply to; throws ArgumentException when none fits.
    /// </summary>
    Service GetSloEndpoint(IList<Service> singleLogoutServices);
}
