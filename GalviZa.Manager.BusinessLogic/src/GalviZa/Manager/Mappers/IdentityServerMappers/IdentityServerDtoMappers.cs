/*
 * Converts admin API DTOs into IdentityServer-backed service entities. Clients go through an
 * AutoMapper configuration built in the constructor, which trims URI fields and converts claims,
 * secrets and properties. Identity resources, API resources and scopes are copied by hand, field
 * by field. Every ToService overload returns null for a null DTO, and the overload is picked by
 * the DTO's static type.
 */
using System.Linq;
using AutoMapper;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.Mappers.IdentityServerMappers
{
    public class IdentityServerDtoMappers : IDtoMappers
    {

        /// <summary>
        /// Holds only the ClientDto to IdentityServerClient map, so only the client overload uses
        /// it.
        /// </summary>
        private IMapper Mapper { get; }

        public IdentityServerDtoMappers()
        {
            var config = new MapperConfiguration(cfg => {
                // Members without a ForMember rule are copied by AutoMapper's name matching. Each
                // claim's Type and Value pair becomes a System.Security.Claims.Claim. Every URI
                // string is trimmed, so "  /signin  " arrives as "/signin". Properties go through
                // ToDictionary, so two entries with the same key throw ArgumentException.
                cfg.CreateMap<ClientDto, IdentityServerClient>()
                .ForMember(x => x.Claims, opt => opt.MapFrom(src =>
                    src.Claims.Select(x => new System.Security.Claims.Claim(x.Type, x.Value))))
                .ForMember(x => x.ClientSecrets, opt => opt.MapFrom(src =>
                    src.ClientSecrets.Select(x => x.ToService())))
                .ForMember(x => x.ClientUri, opt => opt.MapFrom(src => src.ClientUri.Trim()))
                .ForMember(x => x.LogoUri, opt => opt.MapFrom(src => src.LogoUri.Trim()))
                .ForMember(x => x.FrontChannelLogoutUri, opt => opt.MapFrom(src => src.FrontChannelLogoutUri.Trim()))
                .ForMember(x => x.PostLogoutRedirectUris, opt => opt.MapFrom(src => src.PostLogoutRedirectUris.Select(x => x.Trim())))
                .ForMember(x => x.RedirectUris, opt => opt.MapFrom(src => src.RedirectUris.Select(x => x.Trim())))
                .ForMember(x => x.BackChannelLogoutUri, opt => opt.MapFrom(src => src.BackChannelLogoutUri.Trim()))
                .ForMember(x => x.Properties, opt => opt.MapFrom(src => src.Properties.ToDictionary(x => x.Key, x => x.Value)));

            });
            Mapper = config.CreateMapper();
        }

        public BusinessLogic.Entities.Services.IdentityResource ToService(CreateIdentityResourceDto dto)
        {
            if (dto == null)
            {
                return null;
            }

            // The create DTO has no Id, Enabled, Required or similar fields, so those stay at the
            // entity's own initial values.
            return new IdentityServerIdentityResource()
            {
                Name = dto.Name, 
                DisplayName = dto.DisplayName, 
                Description = dto.Description,
                UserClaims = dto.AllowedClaims,
            };
        }

        public BusinessLogic.Entities.Services.IdentityResource ToService(IdentityResourceDto dto)
        {
            if (dto == null)
            {
                return null;
            }
            // Properties are rebuilt with ToDictionary: a duplicate key throws ArgumentException,
            // and a null collection throws ArgumentNullException.
            return new IdentityServerIdentityResource()
            {
                Id = dto.Id,
                Enabled = dto.Enabled,
                Name = dto.Name,
                DisplayName = dto.DisplayName,
                Description = dto.Description,
                Required = dto.Required,
                Emphasize = dto.Emphasize,
                ShowInDiscoveryDocument = dto.ShowInDiscoveryDocument,
                UserClaims = dto.AllowedClaims,
                Properties = dto.Properties.ToDictionary(x => x.Key, x => x.Value),
                NonEditable = dto.NonEditable
            };
        }

        public BusinessLogic.Entities.Services.Client ToService(ClientDto dto)
        {
            if (dto == null)
            {
                return null;
            }
            // Uses the map configured in the constructor, including the trimming and the claim and
            // secret conversions.
            return Mapper.Map<ClientDto, IdentityServerClient>(dto);
        }

        public BusinessLogic.Entities.Services.ApiResource ToService(ProtectedResourceDto dto)
        {
            if (dto == null)
            {
                return null;
            }
            // Scopes are reduced to their names only. Each secret is converted through its own
            // ToService, and ToList materialises the list at once. Properties follow the same
            // duplicate-key rule as the other overloads.
            return new IdentityServerApiResource()
            {
                Id = dto.Id,
                Name = dto.Name,
                DisplayName = dto.DisplayName,
                Description = dto.Description,
                Enabled = dto.Enabled,

                ApiSecrets = dto.Secrets.Select(x => x.ToService()).ToList(),
                Scopes = dto.Scopes.Select(x => x.Name).ToList(),
                UserClaims = dto.AllowedClaims,
                Properties = dto.Properties.ToDictionary(x => x.Key, x => x.Value),

                Created = dto.Created,
                NonEditable = dto.NonEditable,
                AllowedAccessTokenSigningAlgorithms = dto.AllowedAccessTokenSigningAlgorithms,
            };
        }

        public BusinessLogic.Entities.Services.ApiResource ToService(CreateProtectedResourceDto dto)
        {
            if (dto == null)
            {
                return null;
            }
            // Only the name, texts, claims and secrets are set. Id, Enabled, Scopes and Properties
            // stay at the entity's initial values.
            return new IdentityServerApiResource()
            {
                Name = dto.Name,
                DisplayName = dto.DisplayName,
                Description = dto.Description,

                UserClaims = dto.AllowedClaims,
                ApiSecrets = dto.ResourceSecrets.Select(x => x.ToService()).ToList()
            };
        }

        public BusinessLogic.Entities.Services.Scope ToService(ScopeDto dto)
        {
            if (dto == null)
            {
                return null;
            }
            // As with the other overloads, Properties are built with ToDictionary, so duplicate
            // keys throw.
            return new IdentityServerScope
            {
                Id = dto.Id,
                Description = dto.Description,
                DisplayName = dto.DisplayName,
                Emphasize = dto.Emphasize,
                Name = dto.Name,
                Properties = dto.Properties.ToDictionary(x => x.Key, x => x.Value),
                Required = dto.Required,
                ShowInDiscoveryDocument = dto.ShowInDiscoveryDocument,
                UserClaims = dto.UserClaims,
            };
        }
    }
}
