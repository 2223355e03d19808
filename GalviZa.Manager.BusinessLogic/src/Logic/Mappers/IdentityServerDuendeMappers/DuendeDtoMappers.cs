/*
 * Converts manager-side DTOs into the service-layer identity resource, client, API resource and
 * scope objects by building their Duende-specific types. Client conversion goes through an
 * AutoMapper mapper that the constructor builds once. The other conversions copy fields by hand.
 * Every conversion returns null when given a null DTO.
 */
using System;
using System.Linq;
using AutoMapper;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;
using GalviZa.Manager.Mappers;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers
{
    public class DuendeDtoMappers : IDtoMappers
    {
        /// <summary>
        /// Built once in the constructor and used only by the ClientDto conversion.
        /// </summary>
        private IMapper Mapper { get; }

        public DuendeDtoMappers()
        {
            var config = new MapperConfiguration(_ =>
            {
                _.CreateMap<ClientDto, DuendeClient>()
                    .ForMember(x => x.Claims, opt => opt.MapFrom(src => src.Claims.Select(x=>new System.Security.Claims.Claim(x.Type, x.Value))))
                .ForMember(x => x.ClientSecrets, opt => opt.MapFrom(src => src.ClientSecrets.Select(x => DomainMappers.ToService(x))))
                .ForMember(x => x.ClientUri, opt => opt.MapFrom(src => src.ClientUri.Trim()))
                .ForMember(x => x.LogoUri, opt => opt.MapFrom(src => src.LogoUri.Trim()))
                .ForMember(x => x.FrontChannelLogoutUri, opt => opt.MapFrom(src => src.FrontChannelLogoutUri.Trim()))
                .ForMember(x => x.PostLogoutRedirectUris, opt => opt.MapFrom(src => src.PostLogoutRedirectUris.Select(x => x.Trim())))
                .ForMember(x => x.RedirectUris, opt => opt.MapFrom(src => src.RedirectUris.Select(x => x.Trim())))
                .ForMember(x => x.BackChannelLogoutUri, opt => opt.MapFrom(src => src.BackChannelLogoutUri.Trim()))
                .ForMember(x => x.Properties, opt => opt.MapFrom(src => src.Properties.ToDictionary(x => x.Key, x => x.Value)))
                .ForMember(x=>x.DPoPClockSkew, opt=>opt.MapFrom(src=>TimeSpan.FromSeconds(src.DPoPClockSkew)));

            });

            // The resulting mapper is reused for every later client conversion, so the
            // configuration above is evaluated only once per instance.
            Mapper = config.CreateMapper();
        }

        public IdentityResource ToService(CreateIdentityResourceDto dto)
        {
            // A null DTO yields null rather than an empty resource, and each overload below
            // follows the same rule.
            if (dto == null) return null;

            // A fresh EF entity is created only to read its default flag values, so a newly
            // created identity resource starts with the same Enabled, Required, Emphasize,
            // discovery and NonEditable defaults as a stored one. Id is left unset.
            var entity = new global::Duende.IdentityServer.EntityFramework.Entities.IdentityResource();

            return new DuendeIdentityResource
            {
                Enabled = entity.Enabled,
                Name = dto.Name,
                DisplayName = dto.DisplayName,
                Description = dto.Description,
                Required = entity.Required,
                Emphasize = entity.Emphasize,
                ShowInDiscoveryDocument = entity.ShowInDiscoveryDocument,
                UserClaims = dto.AllowedClaims,
                NonEditable = entity.NonEditable
            };
        }

        public IdentityResource ToService(IdentityResourceDto dto)
        {
            if (dto == null) return null;

            // Unlike the create overload, this overload copies Id and every flag from the DTO, so
            // the result reflects the edited state of an existing resource.
            return new DuendeIdentityResource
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

        public Client ToService(ClientDto dto)
        {
            if (dto == null) return null;
            // All member handling, including trimming and the seconds-to-TimeSpan conversion,
            // comes from the map configured in the constructor.
            return Mapper.Map<ClientDto, DuendeClient>(dto);
        }

        public ApiResource ToService(ProtectedResourceDto dto)
        {
            if (dto == null) return null;

            return new DuendeApiResource
            {
                Id = dto.Id,
                Name = dto.Name,
                DisplayName = dto.DisplayName,
                Description = dto.Description,
                RequireResourceIndicator = dto.RequireResourceIndicator,
                Enabled = dto.Enabled,
                ApiSecrets = dto.Secrets.Select(x => DomainMappers.ToService(x)).ToList(),
                Scopes = dto.Scopes.Select(x => x.Name).ToList(),
                UserClaims = dto.AllowedClaims,
                Properties = dto.Properties.ToDictionary(x => x.Key, x => x.Value),
                Created = dto.Created,
                NonEditable = dto.NonEditable,
                AllowedAccessTokenSigningAlgorithms = dto.AllowedAccessTokenSigningAlgorithms
            };
        }

        public ApiResource ToService(CreateProtectedResourceDto dto)
        {
            if (dto == null) return null;

            // Only names, claims and secrets are set; Id, Enabled, Properties and the other
            // members keep whatever values a new DuendeApiResource starts with.
            return new DuendeApiResource
            {
                Name = dto.Name,
                DisplayName = dto.DisplayName,
                Description = dto.Description,
                UserClaims = dto.AllowedClaims,
                ApiSecrets = dto.ResourceSecrets.Select(x => DomainMappers.ToService(x)).ToList()
            };
        }

        public Scope ToService(ScopeDto dto)
        {
            if (dto == null) return null;

            return new DuendeScope
            {
                Id = dto.Id,
                Description = dto.Description,
                DisplayName = dto.DisplayName,
                Emphasize = dto.Emphasize,
                Name = dto.Name,
                Properties = dto.Properties.ToDictionary(x => x.Key, x => x.Value),
                Required = dto.Required,
                ShowInDiscoveryDocument = dto.ShowInDiscoveryDocument,
                UserClaims = dto.UserClaims
            };
        }
    }
}
