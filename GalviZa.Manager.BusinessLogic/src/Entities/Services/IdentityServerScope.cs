/*
 * Seeds a scope's fields from a freshly constructed IdentityServer4 ApiScope, so a new scope
 * starts with the library's defaults.
 */
using System.Collections.Generic;
using IdentityServer4.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public class IdentityServerScope : Scope
    {
        public IdentityServerScope()
        {
            var defaultScope = new ApiScope();

            Name = defaultScope.Name;
            DisplayName = defaultScope.DisplayName;
            Description = defaultScope.Description;
            Required = defaultScope.Required;
            Emphasize = defaultScope.Emphasize;
            ShowInDiscoveryDocument = defaultScope.ShowInDiscoveryDocument;
            // A null claim list or property dictionary becomes an empty one, so callers can add to
            // either without a null check.
            UserClaims = defaultScope.UserClaims ?? new List<string>();
            Properties = defaultScope.Properties ?? new Dictionary<string, string>();
        }
    }
}
