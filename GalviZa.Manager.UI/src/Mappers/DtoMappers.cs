/*
 * Converts between the manager UI's DTOs and the business-logic, identity and claims types, mostly
 * through one shared AutoMapper mapper built once in the static constructor. Callers use the
 * public extension methods, named ToService for DTO to domain and ToDto for the reverse, and each
 * one either delegates to that mapper or builds the target by hand. Several maps trim whitespace
 * from URI fields and reshape key/value collections. The webhook maps call back into this class's
 * own extension methods, so mapping and hand-written conversion are mixed.
 */
using AutoMapper;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Dtos.Webhook;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;
using GalviZa.Manager.Models.SAML;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.Mappers;

public static class DtoMappers
{
    /// <summary>
    /// Shared by every extension method below; it is set only in the static constructor and never
    /// replaced.
    /// </summary>
    private static IMapper Mapper { get; }

    /// <summary>
    /// Runs once, before the first use of any member. If building the configuration throws, the
    /// runtime rethrows a TypeInitializationException on every later call into this class.
    /// </summary>
    static DtoMappers()
    {
        Mapper = new MapperConfiguration(config =>
        {
            // ConstructUsing makes the destination with a parameterless constructor, and the
            // matching members are then copied onto it.
            config.CreateMap<CreateUserDto, User>().ConstructUsing(x => new User());
            config.CreateMap<UserDto, User>().ConstructUsing(x => new User());
            config.CreateMap<User, UserDto>();
            config.CreateMap<User, UserLightWeightDto>();
            config.CreateMap<UserLoginInfo, UserLoginDto>();
            // MemberList.Source makes AutoMapper's configuration check look at the DTO's members
            // rather than the Role's.
            config.CreateMap<CreateRoleDto, Role>(MemberList.Source).ConstructUsing(x => new Role());
            config.CreateMap<RoleDto, Role>().ConstructUsing(x => new Role());
            config.CreateMap<Role, RoleDto>();
            config.CreateMap<CreateClaimTypeDto, ClaimType>();
            config.CreateMap<ClaimTypeDto, ClaimType>();
            config.CreateMap<ClaimType, ClaimTypeDto>();
            // Every URI is trimmed on the way in, so " abc " is stored as "abc"; the redirect URI
            // lists are trimmed item by item.
            config.CreateMap<CreateClientDto, NewGenericWizardClient>(MemberList.Source)
                .ForMember(x => x.ClientType, opt => opt.MapFrom(src => src.ClientType))
                .ForMember(x => x.Secrets, opt => opt.MapFrom(src => src.ClientSecrets))
                .ForMember(x => x.ClientUri, opt => opt.MapFrom(src => src.ClientUri.Trim()))
                .ForMember(x => x.LogoUri, opt => opt.MapFrom(src => src.LogoUri.Trim()))
                .ForMember(x => x.PostLogoutRedirectUris,
                    opt => opt.MapFrom(src => src.PostLogoutRedirectUris.Select(x => x.Trim())))
                .ForMember(x => x.RedirectUris, opt => opt.MapFrom(src => src.RedirectUris.Select(x => x.Trim())));

            // Each claim DTO becomes a new System.Security.Claims.Claim from its Type and Value.
            // The property list is turned into a dictionary, and ToDictionary throws an
            // ArgumentException if two entries share a key.
            config.CreateMap<ClientDto, Client>(MemberList.Destination).ForMember(
                    x => x.Claims, opt => opt.MapFrom(src => src.Claims.Select(x => new System.Security.Claims.Claim(x.Type, x.Value))))
                .ForMember(x => x.ClientSecrets, opt => opt.AllowNull())
                .ForMember(x => x.ClientUri, opt => opt.MapFrom(src => src.ClientUri.Trim()))
                .ForMember(x => x.LogoUri, opt => opt.MapFrom(src => src.LogoUri.Trim()))
                .ForMember(x => x.FrontChannelLogoutUri, opt => opt.MapFrom(src => src.FrontChannelLogoutUri.Trim()))
                .ForMember(x => x.PostLogoutRedirectUris,
                    opt => opt.MapFrom(src => src.PostLogoutRedirectUris.Select(x => x.Trim())))
                .ForMember(x => x.RedirectUris, opt => opt.MapFrom(src => src.RedirectUris.Select(x => x.Trim())))
                .ForMember(x => x.BackChannelLogoutUri, opt => opt.MapFrom(src => src.BackChannelLogoutUri.Trim()))
                .ForMember(x => x.Properties,
                    opt => opt.MapFrom(src => src.Properties.ToDictionary(x => x.Key, x => x.Value)));

            // Reverse of the map above. The properties dictionary is flattened back into a list of
            // PropertyDto, one entry per key.
            config.CreateMap<Client, ClientDto>(MemberList.Source)
                .ForMember(x => x.Claims,
                    opt => opt.MapFrom(src => src.Claims.Select(x => new ClaimDto(x.Type, x.Value))))
                .ForMember(x => x.ClientSecrets, opt => opt.MapFrom(src => src.ClientSecrets))
                .ForMember(x => x.Properties,
                    opt => opt.MapFrom(src => src.Properties.Select(x => new PropertyDto {Key = x.Key, Value = x.Value})));

            // MemberList.None switches off the unmapped-member check for this map. Besides the
            // URIs, the binding-type and endpoint strings for the ACS, SLO and ARS pairs are also
            // trimmed.
            config.CreateMap<SamlCreateClientDto, NewSamlWizardClient>(MemberList.None)
                .ForMember(x => x.ACSBindingType, opt => opt.MapFrom(src => src.ACSBindingType.Trim()))
                .ForMember(x => x.ACSEndpoint, opt => opt.MapFrom(src => src.ACSEndpoint.Trim()))
                .ForMember(x => x.SLOBindingType, opt => opt.MapFrom(src => src.SLOBindingType.Trim()))
                .ForMember(x => x.SLOEndpoint, opt => opt.MapFrom(src => src.SLOEndpoint.Trim()))
                .ForMember(x => x.ARSBindingType, opt => opt.MapFrom(src => src.ARSBindingType.Trim()))
                .ForMember(x => x.ARSEndpoint, opt => opt.MapFrom(src => src.ARSEndpoint.Trim()))
                .ForMember(x => x.ClientUri, opt => opt.MapFrom(src => src.ClientUri.Trim()))
                .ForMember(x => x.LogoUri, opt => opt.MapFrom(src => src.LogoUri.Trim()))
                .ForMember(x => x.PostLogoutRedirectUris,
                    opt => opt.MapFrom(src => src.PostLogoutRedirectUris.Select(x => x.Trim())))
                .ForMember(x => x.RedirectUris, opt => opt.MapFrom(src => src.RedirectUris.Select(x => x.Trim())));

            // Only the URI fields get explicit rules and are trimmed; the other members map by
            // name.
            config.CreateMap<WsFedCreateClientDto, NewWsFedWizardClient>(MemberList.Source).ForMember(x => x.ClientUri,
                    opt => opt.MapFrom(src => src.ClientUri.Trim()))
                .ForMember(x => x.LogoUri, opt => opt.MapFrom(src => src.LogoUri.Trim()))
                .ForMember(x => x.PostLogoutRedirectUris,
                    opt => opt.MapFrom(src => src.PostLogoutRedirectUris.Select(x => x.Trim())))
                .ForMember(x => x.RedirectUris, opt => opt.MapFrom(src => src.RedirectUris.Select(x => x.Trim())));

            // AllowedClaims feeds UserClaims and ResourceSecrets feeds ApiSecrets, because the
            // names differ on the two sides.
            config.CreateMap<CreateProtectedResourceDto, ApiResource>()
                .ForMember(x => x.UserClaims, opt => opt.MapFrom(src => src.AllowedClaims))
                .ForMember(x => x.ApiSecrets, opt => opt.MapFrom(src => src.ResourceSecrets));

            // Only each scope DTO's Name is kept for the resource's Scopes. Properties become a
            // dictionary, which throws on duplicate keys.
            config.CreateMap<ProtectedResourceDto, ApiResource>()
                .ForMember(x => x.UserClaims, opt => opt.MapFrom(src => src.AllowedClaims))
                .ForMember(x => x.Scopes, opt => opt.MapFrom(src => src.Scopes.Select(scopeDto => scopeDto.Name)))
                .ForMember(x => x.ApiSecrets, opt => opt.MapFrom(src => src.Secrets))
                .ForMember(x => x.Properties,
                    opt => opt.MapFrom(src => src.Properties.ToDictionary(x => x.Key, x => x.Value)));

            // Scopes is passed as it is and left to the other maps in this configuration.
            // Properties go back out as a list of PropertyDto.
            config.CreateMap<ApiResource, ProtectedResourceDto>()
                .ForMember(x => x.AllowedClaims, opt => opt.MapFrom(src => src.UserClaims))
                .ForMember(x => x.Scopes, opt => opt.MapFrom(src => src.Scopes))
                .ForMember(x => x.Secrets, opt => opt.MapFrom(src => src.ApiSecrets))
                .ForMember(x => x.Properties,
                    opt => opt.MapFrom(src => src.Properties.Select(x => new PropertyDto {Key = x.Key, Value = x.Value})));
            
            // Claim has no parameterless constructor, so both directions build the object from
            // Type and Value.
            config.CreateMap<ClaimDto, System.Security.Claims.Claim>().ConstructUsing(x => 
                new System.Security.Claims.Claim(x.Type, x.Value));
            config.CreateMap<System.Security.Claims.Claim, ClaimDto>().ConstructUsing(x=>
                new ClaimDto(x.Type, x.Value));
            
            // Same list-to-dictionary and dictionary-to-list reshaping of properties as for
            // clients and resources.
            config.CreateMap<ScopeDto, Scope>()
                .ForMember(x => x.Properties, opt => opt.MapFrom(src => src.Properties.ToDictionary(x => x.Key, x => x.Value)));

            config.CreateMap<Scope, ScopeDto>()
                .ForMember(x => x.Properties,
                    opt => opt.MapFrom(src => src.Properties.Select(x => new PropertyDto {Key = x.Key, Value = x.Value})));


            // Value is named explicitly here, although the public ToService overloads for secrets
            // both return PlainTextSecret instead.
            config.CreateMap<CreateSecretDto, Secret>().ForMember(x => x.Value, opt => opt.MapFrom(src => src.Value));
            config.CreateMap<CreateSecretDto, PlainTextSecret>();
            config.CreateMap<SecretDto, Secret>().ForMember(x => x.Value, opt => opt.MapFrom(src => src.Value));
            config.CreateMap<Secret, SecretDto>();
            
            // PlainTextSecret maps in both directions; these are the maps that the secret
            // extension methods below use.
            config.CreateMap<PlainTextSecret, SecretDto>();
            config.CreateMap<SecretDto, PlainTextSecret>();
            
            config.CreateMap<Consent, ConsentDto>();
            config.CreateMap<UserClaim, UserClaimDto>();
            config.CreateMap<UserClaimDto, UserClaim>();

            config.CreateMap<WebhookDto, Webhook>();
            config.CreateMap<Webhook, WebhookDto>();
            
            // Each webhook value is converted through DtoMappers.ToService, which in turn uses
            // this same mapper. Keys are copied unchanged, so they are unique already and
            // ToDictionary will not throw.
            config.CreateMap<WebhookConfigurationDto, WebhookConfiguration>()
                .ForMember(webhookConfiguration => webhookConfiguration.Webhooks, 
                    opt => opt.MapFrom(webhookConfigurationDto => 
                        webhookConfigurationDto.Webhooks.ToDictionary(webhook => webhook.Key, webhook => DtoMappers.ToService(webhook.Value))));

            // Mirror of the map above, with each value converted through DtoMappers.ToDto.
            config.CreateMap<WebhookConfiguration, WebhookConfigurationDto>()
                .ForMember(webhookConfigurationDto => webhookConfigurationDto.Webhooks, 
                    opt => opt.MapFrom(webhookConfiguration => 
                        webhookConfiguration.Webhooks.ToDictionary(webhook => webhook.Key, webhook => DtoMappers.ToDto(webhook.Value))));

            
        }).CreateMapper();
    }

    public static Role ToService(this CreateRoleDto dto) =>
        Mapper.Map<CreateRoleDto, Role>(dto);

    public static Role ToService(this RoleDto dto) =>
        Mapper.Map<RoleDto, Role>(dto);

    public static RoleDto ToDto(this Role role) =>
        Mapper.Map<Role, RoleDto>(role);

    public static User ToService(this CreateUserDto dto) =>
        Mapper.Map<CreateUserDto, User>(dto);

    public static User ToService(this UserDto dto) =>
        Mapper.Map<UserDto, User>(dto);

    public static UserDto ToDto(this User user) =>
        Mapper.Map<User, UserDto>(user);

    public static UserLightWeightDto ToLightWeightDto(this User user) =>
        Mapper.Map<User, UserLightWeightDto>(user);

    /// <summary>
    /// Built by hand instead of through the mapper: the user's Id goes into Subject, and the other
    /// fields copy across by name.
    /// </summary>
    public static UserLightweightIsInRoleDto ToLightweightIsInRoleDto(this LightweightUserIsInRole user) =>
        new()
        {
            Subject = user.Id,
            Email = user.Email,
            FirstName = user.FirstName,
            IsInRole = user.IsInRole,
            LastName = user.LastName,
            UserName = user.UserName
        };

    public static System.Security.Claims.Claim ToService(this ClaimDto dto) =>
        Mapper.Map<ClaimDto, System.Security.Claims.Claim>(dto);

    public static ClaimDto ToDto(this System.Security.Claims.Claim claim) =>
        Mapper.Map<System.Security.Claims.Claim, ClaimDto>(claim);

    /// <summary>
    /// Built directly from ClaimType and ClaimValue; there is no AutoMapper map for this interface.
    /// </summary>
    public static ClaimDto ToDto(this Cydetra.CustomIdentity.Interfaces.ISSOClaim claim) =>
        new(claim.ClaimType, claim.ClaimValue);
    
    public static ClaimType ToService(this CreateClaimTypeDto dto) =>
        Mapper.Map<CreateClaimTypeDto, ClaimType>(dto);

    public static ClaimType ToService(this ClaimTypeDto dto) =>
        Mapper.Map<ClaimTypeDto, ClaimType>(dto);

    /// <summary>
    /// Picks the map from ClientType rather than from the object's runtime type. The DTO must
    /// really be the matching subclass, or the cast throws an InvalidCastException.
    /// </summary>
    public static NewGenericWizardClient ToService(this CreateClientDto client)
    {
        if (client.ClientType == GenericClientType.Saml)
        {
            // The specific wizard client type is returned through the general return type, so
            // callers that need the SAML fields have to cast it back down.
            return Mapper.Map<NewSamlWizardClient>((SamlCreateClientDto) client);
        }

        if (client.ClientType == GenericClientType.WsFed)
        {
            return Mapper.Map<NewWsFedWizardClient>((WsFedCreateClientDto) client);
        }
        
        // Covers every other ClientType, with the URIs trimmed by the general map.
        return Mapper.Map<CreateClientDto, NewGenericWizardClient>(client);
    }

    public static NewWsFedWizardClient ToService(this WsFedCreateClientDto client) =>
        Mapper.Map<NewWsFedWizardClient>(client);

    public static NewSamlWizardClient ToService(this SamlCreateClientDto client) =>
        Mapper.Map<NewSamlWizardClient>(client);

    /// <summary>
    /// Both secret DTOs turn into PlainTextSecret rather than the Secret type, using the
    /// PlainTextSecret maps in the configuration.
    /// </summary>
    public static PlainTextSecret ToService(this SecretDto dto) =>
        Mapper.Map<SecretDto, PlainTextSecret>(dto);

    public static PlainTextSecret ToService(this CreateSecretDto dto) =>
        Mapper.Map<CreateSecretDto, PlainTextSecret>(dto);

    public static ConsentDto ToDto(this Consent dto) =>
        Mapper.Map<Consent, ConsentDto>(dto);

    public static UserClaimDto ToDto(this UserClaim dto) =>
        Mapper.Map<UserClaim, UserClaimDto>(dto);

    public static UserClaim ToService(this UserClaimDto dto) =>
        Mapper.Map<UserClaimDto, UserClaim>(dto);

    public static WebhookDto ToDto(this Webhook serviceObject) =>
        Mapper.Map<Webhook, WebhookDto>(serviceObject);

    public static Webhook ToService(this WebhookDto dto) =>
        Mapper.Map<WebhookDto, Webhook>(dto);

    /// <summary>
    /// Rebuilt by hand so each value goes through the single-webhook ToDto. Only Webhooks is set on
    /// the new DTO.
    /// </summary>
    public static WebhookConfigurationDto ToDto(this WebhookConfiguration serviceObject) =>
        new()
        {
            Webhooks = serviceObject.Webhooks.ToDictionary(x => x.Key, x => x.Value.ToDto()),
        };

    /// <summary>
    /// Same pattern in the other direction. Any other member of WebhookConfiguration keeps its
    /// default value.
    /// </summary>
    public static WebhookConfiguration ToService(this WebhookConfigurationDto serviceObject) =>
        new()
        {
            Webhooks = serviceObject.Webhooks.ToDictionary(x => x.Key, x => x.Value.ToService()),
        };

    /// <summary>
    /// Uses the name-based map for ASP.NET Core Identity's UserLoginInfo, registered in the static
    /// constructor.
    /// </summary>
    public static UserLoginDto ToDto(this UserLoginInfo dto) =>
        Mapper.Map<UserLoginInfo, UserLoginDto>(dto);
}
