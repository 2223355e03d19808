/*
 * Scope entity seeded from a fresh Duende ApiScope's settings. The null-coalescing fallbacks make
 * UserClaims and Properties empty, non-null collections after construction whenever the model
 * supplies none.
 */
using System.Collections.Generic;
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public class DuendeScope : Scope
{
    public DuendeScope()
    {
        var scope = new global::Duende.IdentityServer.Models.ApiScope() ;

        Name = scope.Name;
        DisplayName = scope.DisplayName;
        Description = scope.Description;
        Required = scope.Required;
        Emphasize = scope.Emphasize;
        ShowInDiscoveryDocument = scope.ShowInDiscoveryDocument;
        UserClaims = scope.UserClaims ?? new List<string>();
        Properties = scope.Properties ?? new Dictionary<string, string>();
    }
}
