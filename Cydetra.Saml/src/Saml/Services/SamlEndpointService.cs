using Cydetra.Saml.Models;

namespace Cydetra.Saml.Services;

/// <summary>
/// Picks the single logout endpoint to reply to: the default one, else POST, else redirect,
/// else artifact.
/// </summary>
public class SamlEndpointService : ISamlEndpointService
{
    private static readonly string[] Preference = { SamlBindings.HttpPost, SamlBindings.HttpRedirect, SamlBindings.HttpArtifact };

    public Service GetSloEndpoint(IList<Service> singleLogoutServices)
    {
        var services = singleLogoutServices?.Where(x => Preference.Contains(x.Binding) && !string.IsNullOrWhiteSpace(x.Location)).ToList();
        if (services == null || services.Count == 0)
        {
            throw new ArgumentException("No single logout endpoint with a supported binding is configured");
        }

        return services.FirstOrDefault(x => x.IsDefault)
               ?? services.OrderBy(x => Array.IndexOf(Preference, x.Binding)).First();
    }
}
