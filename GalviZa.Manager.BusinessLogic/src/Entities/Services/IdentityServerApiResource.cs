/*
 * Gives the app's API resource entity the starting values of a newly constructed IdentityServer4
 * ApiResource, so a fresh instance begins with the library's defaults rather than the type's own.
 * Secrets need a projection into the app's Secret type because the library's secret type differs,
 * while the remaining values are assigned directly. The DTO hook adds nothing beyond what the base
 * class supplies.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using GalviZa.Manager.Models;
using IdentityServer4.Models;
using Secret = IdentityServer4.Models.Secret;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public class IdentityServerApiResource : ApiResource
    {
        public IdentityServerApiResource() : base()
        {
            var defaultApiResource = new IdentityServer4.Models.ApiResource();
            Name = defaultApiResource.Name;
            DisplayName = defaultApiResource.DisplayName;
            Enabled = defaultApiResource.Enabled;
            Description = defaultApiResource.Description;
            UserClaims = defaultApiResource.UserClaims;
            Scopes = defaultApiResource.Scopes;
            AllowedAccessTokenSigningAlgorithms = defaultApiResource.AllowedAccessTokenSigningAlgorithms;
            
            ApiSecrets = defaultApiResource.ApiSecrets
                .Select(x => new Entities.Services.Secret
                {
                    Type = x.Type,
                    Value = x.Value,
                    Description = x.Description,
                    Expiration = x.Expiration,
                })
                .ToList();
            
            Properties = defaultApiResource.Properties;
        }
        
        /// <summary>
        /// Returns the DTO unchanged, since this type has no fields of its own to add.
        /// </summary>
        protected override ProtectedResourceDto ToDtoExtended(ProtectedResourceDto dto)
        {
            return dto;
        }
    }
}
