/*
 * Abstract base for scopes that converts itself into a ScopeDto. It is exposed as a "scope"
 * authorization resource identified by Name, so its numeric Id plays no part in authorization.
 */
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public abstract class Scope : IAuthorizationResource
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public bool Required { get; set; }
        public bool Emphasize { get; set; }
        public bool ShowInDiscoveryDocument { get; set; }
        public ICollection<string> UserClaims { get; set; }
        public IDictionary<string, string> Properties { get; set; }

        /// <summary>
        /// UserClaims and Properties must be non-null, because ToList and Select throw on null.
        /// Each property pair becomes a PropertyDto.
        /// </summary>
        public ScopeDto ToDto()
        {
            return new ScopeDto
            {
                Id = Id,
                Name = Name,
                DisplayName = DisplayName,
                Description = Description,
                Required = Required,
                Emphasize = Emphasize,
                ShowInDiscoveryDocument = ShowInDiscoveryDocument,
                UserClaims = UserClaims.ToList(),
                Properties = Properties.Select(x=>new PropertyDto(){ Key = x.Key, Value = x.Value}).ToList(),
                IsFinalInstanceOnResource = IsFinalInstanceOnResource

            };
        }

        public string ResourceType => "scope";
        public string ResourceIdentifier => Name;

        /// <summary>
        /// Defaults to true and is copied into the DTO unchanged.
        /// </summary>
        public bool IsFinalInstanceOnResource { get; set; } = true;
    }
}
