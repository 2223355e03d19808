/*
 * AutoMapper profile that declares conversions between DTOs and entity or identity types for
 * users, roles, claim types, claims, scopes, secrets, consents, user claims and webhooks. Every
 * map is registered in the constructor and takes effect once the profile is added to an AutoMapper
 * configuration. Most maps pair members by matching names. Custom rules cover construction of the
 * destination, renamed members, reshaping scope properties between a list and a dictionary, and
 * webhook dictionaries whose values are converted through this same profile's maps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using AutoMapper;
using GalviZa.Manager.BusinessLogic.Dtos.Identity;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Identity;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.BusinessLogic.Dtos.Webhook;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Mappers;

public class SharedDtoMapperProfile : Profile
{
    public SharedDtoMapperProfile()
    {
        #region User
        // ConstructUsing supplies a new User from its parameterless constructor, so AutoMapper
        // does not pick a constructor from the source members; matching members are then copied
        // onto that instance.
        this.CreateMap<CreateUserDto, Entities.Services.User>()
            .ConstructUsing(x => new Entities.Services.User());
        this.CreateMap<UserDto, Entities.Services.User>()
            .ConstructUsing(x => new Entities.Services.User());
        this.CreateMap<Entities.Services.User, UserDto>();
        this.CreateMap<Entities.Services.User, UserLightWeightDto>();
        this.CreateMap<UserLoginInfo, UserLoginDto>();
        // The DTO's Subject has no same-named source member, so it is filled from Id; the other
        // members still match by name.
        this.CreateMap<Entities.Services.LightweightUserIsInRole, UserLightweightIsInRoleDto>()
            .ForMember(x => x.Subject, opt => { opt.MapFrom(src => src.Id); });
        #endregion
        #region Role
        // MemberList.Source makes configuration validation require that every CreateRoleDto member
        // is used, rather than that every Role member is filled.
        this.CreateMap<CreateRoleDto, Entities.Services.Role>(MemberList.Source)
            .ConstructUsing(x => new Entities.Services.Role());
        this.CreateMap<RoleDto, Entities.Services.Role>()
            .ConstructUsing(x => new Entities.Services.Role());
        this.CreateMap<RoleWithClaimsDto, RoleWithClaims>()
            .ConstructUsing(x => new RoleWithClaims());
        this.CreateMap<Entities.Services.Role, RoleDto>();
        this.CreateMap<RoleWithClaims, RoleWithClaimsDto>();
        #endregion
        #region Claim Type
        this.CreateMap<CreateClaimTypeDto, Entities.Services.ClaimType>();
        this.CreateMap<ClaimTypeDto, Entities.Services.ClaimType>();
        this.CreateMap<Entities.Services.ClaimType, ClaimTypeDto>();
        #endregion
        #region Claim
        // Claim is created through its (type, value) constructor from the DTO's Type and Value, so
        // no other claim data is carried over.
        this.CreateMap<Entities.Services.ClaimDto, Claim>()
            .ConstructUsing(x => new Claim(x.Type, x.Value));
        this.CreateMap<Claim, Entities.Services.ClaimDto>()
            .ConstructUsing(x => new Entities.Services.ClaimDto(x.Type, x.Value));
        #endregion
        #region Claim MCP
        this.CreateMap<ClaimMcpDto, Entities.Services.ClaimDto>()
            .ConstructUsing(x => new Entities.Services.ClaimDto(x.Type, x.Value));
        this.CreateMap<ClaimMcpDto, Claim>()
            .ConstructUsing(x => new Claim(x.Type, x.Value));
        #endregion
        #region Scope
        this.CreateMap<ScopeDto, Entities.Services.Scope>()
            .ForMember(x => x.Properties, opt =>
            {
                // Turns the list of key/value entries into the entity's dictionary, e.g.
                // [{Key:"a", Value:"1"}] becomes {"a":"1"}; ToDictionary throws on two entries
                // with the same key.
                opt.MapFrom(src => src.Properties.ToDictionary(x => x.Key, x => x.Value));
            });
        this.CreateMap<Entities.Services.Scope, ScopeDto>()
            .ForMember(x => x.Properties, opt =>
            {
                // Reverse direction: each dictionary entry becomes one PropertyDto, in the
                // dictionary's enumeration order.
                opt.MapFrom(src => src.Properties.Select(x => new PropertyDto { Key = x.Key, Value = x.Value }));
            });
        #endregion
        #region Secret
        this.CreateMap<MCP.Dtos.SecretMcpDto, Entities.Services.CreateSecretDto>();
        this.CreateMap<MCP.Dtos.SecretMcpDto, Entities.Services.Secret>();
        this.CreateMap<Entities.Services.CreateSecretDto, Entities.Services.Secret>()
            .ForMember(x => x.Value, opt =>
            {
                opt.MapFrom(src => src.Value);
            });
        // The same create DTO can also produce a PlainTextSecret, matched purely by member names.
        this.CreateMap<Entities.Services.CreateSecretDto, Entities.Services.PlainTextSecret>();
        this.CreateMap<SecretDto, Entities.Services.Secret>()
            .ForMember(x => x.Value, opt =>
            {
                opt.MapFrom(src => src.Value);
            });
        this.CreateMap<Entities.Services.Secret, SecretDto>();
        this.CreateMap<Entities.Services.PlainTextSecret, SecretDto>();
        this.CreateMap<SecretDto, Entities.Services.PlainTextSecret>();
        #endregion
        #region Grants
        this.CreateMap<Entities.Services.Consent, ConsentDto>();
        #endregion
        #region User Claim
        this.CreateMap<Entities.Services.UserClaim, UserClaimDto>();
        this.CreateMap<UserClaimDto, Entities.Services.UserClaim>();
        #endregion
        #region Webhooks
        this.CreateMap<WebhookDto, Webhook>();
        this.CreateMap<Webhook, WebhookDto>();
        this.CreateMap<WebhookConfigurationDto, WebhookConfiguration>()
            .ForMember(webhookConfiguration => webhookConfiguration.Webhooks, opt =>
            {
                // This resolver overload receives the resolution context, so each value goes
                // through the WebhookDto-to-Webhook map declared just above while each
                // WebhookNames key is copied unchanged; a repeated key makes ToDictionary throw.
                opt.MapFrom<Dictionary<WebhookNames, Webhook>>((webhookConfigurationDto, _, _, context) =>
                    webhookConfigurationDto.Webhooks.ToDictionary(
                    webhook => webhook.Key,
                    webhook => context.Mapper.Map<WebhookDto, Webhook>(webhook.Value)
                ));
            });
        this.CreateMap<WebhookConfiguration, WebhookConfigurationDto>()
            .ForMember(webhookConfigurationDto => webhookConfigurationDto.Webhooks, opt =>
            {
                // Mirror of the map above: each Webhook value is converted by the
                // Webhook-to-WebhookDto map and the keys stay the same.
                opt.MapFrom<Dictionary<WebhookNames, WebhookDto>>((webhookConfiguration, _, _, context) =>
                    webhookConfiguration.Webhooks.ToDictionary(
                        webhook => webhook.Key,
                        webhook => context.Mapper.Map<Webhook, WebhookDto>(webhook.Value)
                    ));
            });
        #endregion
    }
}
