/*
 * Holds a client consent record with the client's display details, when it was created, an
 * optional expiry and the scope names.
 */
namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class Consent
{
    public string ClientId { get; set; }
    public string ClientName { get; set; }
    public string ClientUrl { get; set; }
    public string ClientLogoUrl { get; set; }
    public string ClientDescription { get; set; }

    public DateTime Created { get; set; }
    public DateTime? Expires { get; set; }

    public List<string> Scopes { get; set; }
}
