/*
 * Abstract base for identity resources that copies its fields into an IdentityResourceDto. It is
 * exposed as an "identityResource" authorization resource identified by Id.
 */
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public abstract class IdentityResource : IAuthorizationResource
    {
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        public bool Emphasize { get; set; }
        public bool ShowInDiscoveryDocument { get; set; }
        public ICollection<string> UserClaims { get; set; }
        public IDictionary<string, string> Properties { get; set; }
        public System.DateTime Created { get; set; }
        public System.DateTime? Updated { get; set; }
        public bool NonEditable { get; set; }
        public string NormalizedName { get; set; }
        
        /// <summary>
        /// Virtual so subclasses can extend the mapping. Null UserClaims or Properties give null
        /// DTO lists rather than empty ones, and Created, Updated and NormalizedName are not
        /// copied.
        /// </summary>
        public virtual IdentityResourceDto ToDto()
        {
            
            return new IdentityResourceDto()
            {
                Id = Id,
                Name = Name,
                DisplayName = DisplayName,
                Description = Description,
                Enabled = Enabled,
                Required = Required,
                Emphasize = Emphasize,
                ShowInDiscoveryDocument = ShowInDiscoveryDocument,
                AllowedClaims = UserClaims?.ToList(),
                NonEditable = NonEditable,
                Properties = Properties?.Select(x=> new PropertyDto(){ Key = x.Key, Value = x.Value }).ToList()
            };
        }

        public string ResourceType => "identityResource";
        public string ResourceIdentifier => Id;

        /// <summary>
        /// Defaults to a fresh GUID string for each instance.
        /// </summary>
        public string Id { get; set; } = System.Guid.NewGuid().ToString();
    }
}
