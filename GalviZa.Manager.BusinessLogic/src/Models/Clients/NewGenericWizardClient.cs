/*
 * Holds the values a client-creation wizard gathers for a new client: its type and id, its display
 * details and consent flag, its redirect, scope and CORS lists, its secrets and two optional
 * integer timing values.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Models.Clients;

public class NewGenericWizardClient
{
    public GenericClientType ClientType { get; set; }
    public string ClientId { get; set; }
    public string ClientName { get; set; }
    public string ClientUri { get; set; }
    public string LogoUri { get; set; }
    public string Description { get; set; }
    public bool RequireConsent { get; set; } = false;
    /// <summary>
    /// The list members start as empty lists rather than null, so callers can add items without a
    /// null check.
    /// </summary>
    public IList<string> RedirectUris { get; set; } = new List<string>();
    public IList<string> PostLogoutRedirectUris { get; set; } = new List<string>();
    public IList<string> AllowedScopes { get; set; } = new List<string>();
    public IList<string> AllowedCorsOrigins { get; set; } = new List<string>();
    public IList<Secret> Secrets { get; set; } = new List<Secret>();
    public int? CibaLifetime { get; set; }
    public int? PollingInterval { get; set; }
}
