/*
 * Seeds an identity resource's fields from a fresh IdentityServer4 Entity Framework
 * IdentityResource entity, reducing its claim rows to claim type names and its property rows to a
 * key-to-value dictionary.
 */
using System.Linq;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public class IdentityServerIdentityResource : IdentityResource
    {
        public IdentityServerIdentityResource()
        {
            var defaultApiResource = new IdentityServer4.EntityFramework.Entities.IdentityResource();

            Enabled = defaultApiResource.Enabled;
            Name = defaultApiResource.Name;
            DisplayName = defaultApiResource.DisplayName;
            Description = defaultApiResource.Description;
            Required = defaultApiResource.Required;
            Emphasize = defaultApiResource.Emphasize;
            ShowInDiscoveryDocument = defaultApiResource.ShowInDiscoveryDocument;
            // The null-conditional keeps a null source collection as null here rather than
            // producing an empty list.
            UserClaims = defaultApiResource.UserClaims?.Select(x => x.Type).ToList();
            Properties = defaultApiResource.Properties?.ToDictionary(x => x.Key, x => x.Value);
            NonEditable = defaultApiResource.NonEditable;
        }

    }
}
