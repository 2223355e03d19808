/*
 * Collects import results in separate lists for clients, identity resources, protected (API)
 * resources and claim types. Each list is a public field initialised empty.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class ImportAuditReport
{
    public List<ImportResourceReport<ClientWithExtensions>> Clients = new();
    public List<ImportResourceReport<IdentityResource>> IdentityResources = new();
    /// <summary>
    /// API resources are reported under the ProtectedResources list.
    /// </summary>
    public List<ImportResourceReport<ApiResource>> ProtectedResources = new();
    public List<ImportResourceReport<ClaimType>> ClaimTypes = new();
}

/// <summary>
/// Groups a client with an optional SAML service provider and relying party. All three properties
/// are nullable.
/// </summary>
public class ClientWithExtensions
{
    public Client? Client { get; set; }
    public ISamlServiceProvider? ServiceProvider { get; set; }
    public RelyingParty? RelyingParty { get; set; }
}
