/*
 * Abstract base for protected API resources that maps its data into a ProtectedResourceDto. It is
 * exposed as a "protectedResource" authorization resource identified by Id. ToDto fills the shared
 * fields and then passes the DTO to ToDtoExtended, where each subclass adds or replaces its own
 * parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public abstract class ApiResource : IAuthorizationResource
    {
        public string Name { get; set; }
        public string NormalizedName { get; set; }
        public string DisplayName { get; set; }
        public bool Enabled { get; set; }
        public string Description { get; set; }
        public bool NonEditable { get; set; }
        public ICollection<string> UserClaims { get; set; }
        public IDictionary<string, string> Properties { get; set; }
        public ICollection<string> Scopes { get; set; }
        public ICollection<Secret> ApiSecrets { get; set; }
        public DateTime Created { get; set; }
        public ICollection<string> AllowedAccessTokenSigningAlgorithms { get; set; }
        
        
        /// <summary>
        /// UserClaims and AllowedAccessTokenSigningAlgorithms must be non-null, because ToList
        /// throws on null. Null secrets, scopes or properties become empty lists. Scopes come from
        /// the scopes argument, not from the Scopes name list, and obscureSecrets is passed to each
        /// Secret.ToDto.
        /// </summary>
        public ProtectedResourceDto ToDto(List<Scope> scopes=null, bool obscureSecrets=false)
        {
            var dto = new ProtectedResourceDto()
            {
                Id = Id,
                AllowedClaims = UserClaims.ToList(),
                AllowedAccessTokenSigningAlgorithms = AllowedAccessTokenSigningAlgorithms.ToList(),
                Created = Created,
                Description = Description,
                DisplayName = DisplayName,
                Enabled = Enabled,
                Name = Name,
                NonEditable = NonEditable,
                Secrets = ApiSecrets != null ? ApiSecrets.Select(x=>x.ToDto(obscureSecrets)).ToList() : new List<SecretDto>(),
                Scopes = scopes != null ? scopes.Select(x=>x.ToDto()).ToList() : new List<ScopeDto>(),
                Properties = Properties != null ? Properties.Select(x=>new PropertyDto(){ Key = x.Key, Value = x.Value }).ToList() : new List<PropertyDto>(),

            };

            dto = ToDtoExtended(dto);
            return dto;
        }

        protected abstract ProtectedResourceDto ToDtoExtended(ProtectedResourceDto dto);

        public string ResourceType => "protectedResource";
        public string ResourceIdentifier => Id;

        /// <summary>
        /// Each new instance gets a fresh GUID string, which also serves as its authorization
        /// identifier.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
    }
}
