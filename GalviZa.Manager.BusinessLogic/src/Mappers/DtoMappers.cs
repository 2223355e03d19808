/*
 * Converts identity, role, claim-type, scope, secret, consent and webhook objects to and from
 * their DTO shapes, including the MCP DTOs, through extension methods on one static class. Most
 * methods build a new target and copy properties one by one. ApplyToScope instead overwrites
 * fields on a Scope the caller passes in. Collections are converted element by element through the
 * other mappers here, so ToUser relies on ToRole and ToClaim, and the webhook configuration
 * mappers rely on ToWebhook and ToWebhookDto. Some entity-to-DTO directions delegate to ToDto
 * methods instead of copying fields here.
 */
using GalviZa.Manager.BusinessLogic.Dtos.Identity;
using GalviZa.Manager.BusinessLogic.Dtos.Webhook;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Webhooks;
using GalviZa.Manager.BusinessLogic.Entities.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Identity;
using System.Security.Claims;

namespace GalviZa.Manager.BusinessLogic.Mappers;

public static class DtoMappers
{   
    /// <summary>
    /// Only Type and Value reach the DTO. A claim's issuer, value type and properties are dropped,
    /// so a round trip through ClaimDto does not restore them.
    /// </summary>
    public static ClaimDto ToClaimDto(this Claim claim)
    {
        return new ClaimDto(claim.Type, claim.Value);
    }

    /// <summary>
    /// The Claim constructor takes the default issuer and string value type, and throws
    /// ArgumentNullException if Type or Value is null.
    /// </summary>
    public static Claim ToClaim(this ClaimDto claim)
    {
        return new Claim(claim.Type, claim.Value);
    }

    public static RoleDto ToRoleDto(this Role role)
    {
        return new RoleDto
        {
            Id = role.Id,
            Description = role.Description,
            Name = role.Name,
            Reserved = role.Reserved
        };
    }

    public static Role ToRole(this RoleDto role)
    {
        return new Role
        {
            Id = role.Id,
            Description = role.Description,
            Name = role.Name,
            Reserved = role.Reserved
        };
    }

    /// <summary>
    /// No Subject is set here. A null Roles or Claims list becomes an empty list, so the new User
    /// never carries null collections.
    /// </summary>
    public static User ToUser(this CreateUserDto createUserDto)
    {
        return new User
        {
            Username = createUserDto.Username, 
            Email = createUserDto.Email, 
            FirstName = createUserDto.FirstName,
            LastName = createUserDto.LastName, 
            Roles = createUserDto.Roles?.Select(x => x.ToRole()).ToList() ?? new List<Role>(), 
            Claims = createUserDto.Claims?.Select(x => x.ToClaim()).ToList() ?? new List<Claim>()
        };
    }

    /// <summary>
    /// The same null-to-empty rule as the create overload applies. Unlike that overload, this one
    /// also copies Subject and the block, lockout, deletion and two-factor state.
    /// </summary>
    public static User ToUser(this UserDto userDto)
    {
        return new User
        {
            Subject = userDto.Subject,
            Username = userDto.Username,
            Email = userDto.Email,
            FirstName = userDto.FirstName,
            LastName = userDto.LastName,
            Roles = userDto.Roles?.Select(x => x.ToRole()).ToList() ?? new List<Role>(),
            IsBlocked = userDto.IsBlocked,
            Claims = userDto.Claims?.Select(x => x.ToClaim()).ToList() ?? new List<Claim>(),
            TwoFactorEnabled = userDto.TwoFactorEnabled,
            TotpEnabled = userDto.TotpEnabled,
            LockoutEnd = userDto.LockoutEnd,
            LockoutEnabled = userDto.LockoutEnabled,
            IsDeleted = userDto.IsDeleted,
        };
        
        
    }

    /// <summary>
    /// Unlike ToUser, a null Roles or Claims on the entity stays null in the DTO instead of
    /// becoming an empty list.
    /// </summary>
    public static UserDto ToUserDto(this User user)
    {
        return new UserDto
        {
            Subject = user.Subject,
            Username = user.Username,
            Email = user.Email,
            FirstName = user.FirstName,
            LastName = user.LastName,
            Roles = user.Roles?.Select(x => x.ToRoleDto()).ToList(),
            IsBlocked = user.IsBlocked,
            LockoutEnd = user.LockoutEnd,
            LockoutEnabled = user.LockoutEnabled,
            IsDeleted = user.IsDeleted,
            Claims = user.Claims?.Select(x => x.ToClaimDto()).ToList(),
            TwoFactorEnabled = user.TwoFactorEnabled,
            TotpEnabled = user.TotpEnabled,
        };
        
        
    }

    /// <summary>
    /// Roles, claims and two-factor flags are left out. This keeps only identity and account-status
    /// fields, which suits listings.
    /// </summary>
    public static UserLightWeightDto ToUserLightWeightDto(this User user)
    {
        return new UserLightWeightDto
        {
            Subject = user.Subject,
            Username = user.Username,
            Email = user.Email, 
            FirstName = user.FirstName, 
            LastName = user.LastName, 
            IsBlocked = user.IsBlocked, 
            LockoutEnd = user.LockoutEnd, 
            LockoutEnabled = user.LockoutEnabled, 
            IsDeleted = user.IsDeleted
        };
    }

    public static UserLoginDto ToUserLoginDto(this UserLoginInfo login)
    {
        return new UserLoginDto
        {
            LoginProvider = login.LoginProvider,
            ProviderKey = login.ProviderKey,
            ProviderDisplayName = login.ProviderDisplayName
        };
    }

    /// <summary>
    /// The entity's Id becomes the DTO's Subject. IsInRole is passed through unchanged.
    /// </summary>
    public static UserLightweightIsInRoleDto ToUserLightweightIsInRoleDto(this LightweightUserIsInRole user)
    {
        return new UserLightweightIsInRoleDto()
        {
            Subject = user.Id, 
            Email = user.Email, 
            FirstName = user.FirstName, 
            LastName = user.LastName, 
            UserName = user.UserName, 
            IsInRole = user.IsInRole,
        };
    }

    /// <summary>
    /// Only Name and Description are copied. Id and Reserved keep whatever defaults Role gives
    /// them.
    /// </summary>
    public static Role ToRole(this CreateRoleDto dto)
    {
        return new Role()
        {
            Name = dto.Name, 
            Description = dto.Description, 
        };
    }

    /// <summary>
    /// A null Claims list stays null here, unlike the empty-list fallback in ToUser.
    /// </summary>
    public static RoleWithClaims ToRoleWithClaims(this RoleWithClaimsDto dto)
    {
        return new RoleWithClaims()
        {
            Id = dto.Id, 
            Name = dto.Name,
            Description = dto.Description, 
            Reserved = dto.Reserved,
            Claims = dto.Claims?.Select(c => c.ToClaim()).ToList()
        }; 
    }

    public static RoleWithClaimsDto ToRoleWithClaimsDto(this RoleWithClaims role)
    {
        return new RoleWithClaimsDto()
        {
            Id = role.Id,
            Name = role.Name,
            Description = role.Description,
            Reserved = role.Reserved, 
            Claims = role.Claims?.Select(c => c.ToClaimDto()).ToList()
        };
    }

    /// <summary>
    /// The create DTO supplies no Id or Reserved, so the new ClaimType keeps its defaults for
    /// those.
    /// </summary>
    public static ClaimType ToClaimType(this CreateClaimTypeDto dto)
    {
        return new ClaimType
        {
            Name = dto.Name,
            DisplayName = dto.DisplayName,
            Description = dto.Description,
            Required = dto.Required,
            ValueType = dto.ValueType,
            Rule = dto.Rule,
            RuleValidationFailureDescription = dto.RuleValidationFailureDescription,
            UserEditable = dto.UserEditable,
            AllowedValues = dto.AllowedValues
        };
    }

    /// <summary>
    /// Differs from the create overload by also carrying Id and Reserved from the DTO.
    /// </summary>
    public static ClaimType ToClaimType(this ClaimTypeDto dto)
    {
        return new ClaimType
        {
            Id = dto.Id,
            Name = dto.Name,
            DisplayName = dto.DisplayName,
            Description = dto.Description,
            Required = dto.Required,
            Reserved = dto.Reserved,
            ValueType = dto.ValueType,
            Rule = dto.Rule,
            RuleValidationFailureDescription = dto.RuleValidationFailureDescription,
            UserEditable = dto.UserEditable,
            AllowedValues = dto.AllowedValues
        };
    }

    /// <summary>
    /// Delegates to ToDto, so this direction uses the same mapping as other callers of ToDto.
    /// </summary>
    public static ClaimTypeDto ToClaimTypeDto(this ClaimType claimType) => claimType.ToDto();

    /// <summary>
    /// An MCP claim maps to ClaimDto by Type and Value only, like the Claim-based overload.
    /// </summary>
    public static ClaimDto ToClaimDto(this ClaimMcpDto dto)
    {
        return new ClaimDto(dto.Type, dto.Value);
    }

    /// <summary>
    /// Skips ClaimDto and builds the Claim directly, with the same null rules as the Claim
    /// constructor.
    /// </summary>
    public static Claim ToClaim(this ClaimMcpDto dto)
    {
        return new Claim(dto.Type, dto.Value);
    }

    /// <summary>
    /// Overwrites every listed field on the given scope, Id included, rather than creating a new
    /// Scope.
    /// </summary>
    public static void ApplyToScope(this ScopeDto dto, Scope scope)
    {
        scope.Id = dto.Id;
        scope.Name = dto.Name;
        scope.DisplayName = dto.DisplayName;
        scope.Description = dto.Description;
        scope.Required = dto.Required;
        scope.Emphasize = dto.Emphasize;
        scope.ShowInDiscoveryDocument = dto.ShowInDiscoveryDocument;
        scope.IsFinalInstanceOnResource = dto.IsFinalInstanceOnResource;
        scope.UserClaims = dto.UserClaims;
        // Builds a new dictionary from the DTO's pairs. ToDictionary throws ArgumentNullException
        // if Properties is null and ArgumentException on a repeated key. By then the fields above
        // have already been assigned.
        scope.Properties = dto.Properties.ToDictionary(x => x.Key, x => x.Value);
    }
    
    public static ScopeDto ToScopeDto(this Scope scope) => scope.ToDto();

    /// <summary>
    /// Carries no Id, so the result describes a secret still to be created.
    /// </summary>
    public static CreateSecretDto ToCreateSecretDto(this SecretMcpDto dto)
    {
        return new CreateSecretDto
        {
            Type = dto.Type,
            Value = dto.Value,
            Description = dto.Description,
            Expiration = dto.Expiration, 
            Created = dto.Created
        };
    }

    /// <summary>
    /// Builds a Secret with no Id from an MCP secret, copying the same five fields as the create
    /// DTO path.
    /// </summary>
    public static Secret ToSecret(this SecretMcpDto dto)
    {
        return new Secret
        {
            Type = dto.Type, 
            Value = dto.Value,
            Description = dto.Description, 
            Expiration = dto.Expiration, 
            Created = dto.Created
        };
    }

    public static Secret ToSecret(this CreateSecretDto dto)
    {
        return new Secret()
        {
            Type = dto.Type, 
            Value = dto.Value,
            Description = dto.Description, 
            Expiration = dto.Expiration, 
            Created = dto.Created
        };
    }
    
    /// <summary>
    /// Copies the same fields as ToSecret but builds a PlainTextSecret. The type chosen here
    /// decides which ToSecretDto overload a later conversion uses.
    /// </summary>
    public static PlainTextSecret ToPlainTextSecret(this CreateSecretDto dto)
    {
        return new PlainTextSecret()
        {
            Type = dto.Type, 
            Value = dto.Value,
            Description = dto.Description, 
            Expiration = dto.Expiration, 
            Created = dto.Created
        };
    }
    
    /// <summary>
    /// Keeps the DTO's Id, unlike the create-DTO and MCP overloads.
    /// </summary>
    public static Secret ToSecret(this SecretDto dto)
    {
        return new Secret()
        {
            Id = dto.Id,
            Type = dto.Type, 
            Value = dto.Value,
            Description = dto.Description, 
            Expiration = dto.Expiration, 
            Created = dto.Created
        };
    }
    
    /// <summary>
    /// Passes false to ToDto, while the PlainTextSecret overload below calls ToDto with no
    /// argument. The two kinds of secret therefore go through different ToDto calls.
    /// </summary>
    public static SecretDto ToSecretDto(this Secret secret) => secret.ToDto(false);

    public static SecretDto ToSecretDto(this PlainTextSecret secret) => secret.ToDto();

    /// <summary>
    /// Keeps Id, like the Secret overload above, but yields the PlainTextSecret type.
    /// </summary>
    public static PlainTextSecret ToPlainTextSecret(this SecretDto dto)
    {
        return new PlainTextSecret()
        {
            Id = dto.Id,
            Type = dto.Type,
            Value = dto.Value,
            Description = dto.Description,
            Expiration = dto.Expiration,
            Created = dto.Created
        };
    }

    /// <summary>
    /// Client details, timestamps and Scopes are assigned as they stand.
    /// </summary>
    public static ConsentDto ToConsentDto(this Consent consent)
    {
        return new ConsentDto()
        {
            ClientId = consent.ClientId,
            ClientName = consent.ClientName,
            ClientUrl = consent.ClientUrl,
            ClientLogoUrl = consent.ClientLogoUrl,
            ClientDescription = consent.ClientDescription,
            Created = consent.Created,
            Expires = consent.Expires,
            Scopes = consent.Scopes,
        };
    }

    /// <summary>
    /// Subject and the Claims collection are assigned directly, in both this direction and the
    /// reverse one below.
    /// </summary>
    public static UserClaimDto ToUserClaimDto(this UserClaim userClaim)
    {
        return new UserClaimDto()
        {
            Subject = userClaim.Subject,
            Claims = userClaim.Claims,
        };
    }

    public static UserClaim ToUserClaim(this UserClaimDto dto)
    {
        return new UserClaim()
        {
            Subject = dto.Subject, 
            Claims = dto.Claims
        };
    }

    /// <summary>
    /// Copies Url, ScopeName and Enabled, the same three fields ToWebhookDto copies back.
    /// </summary>
    public static Webhook ToWebhook(this WebhookDto dto)
    {
        return new Webhook()
        {
            Url = dto.Url, 
            ScopeName = dto.ScopeName,
            Enabled = dto.Enabled
        };
    }

    /// <summary>
    /// Copies the same three fields back to the DTO.
    /// </summary>
    public static WebhookDto ToWebhookDto(this Webhook webhook)
    {
        return new WebhookDto()
        {
            Url = webhook.Url, 
            ScopeName = webhook.ScopeName,
            Enabled = webhook.Enabled
        };
    }

    /// <summary>
    /// Each entry keeps its key and converts its value. For example, {"orders": WebhookDto} becomes
    /// {"orders": Webhook}. A null Webhooks dictionary throws ArgumentNullException, and a null
    /// entry value fails inside ToWebhook.
    /// </summary>
    public static WebhookConfiguration ToWebhookConfiguration(this WebhookConfigurationDto dto)
    {
        return new WebhookConfiguration()
        {
            Webhooks = dto.Webhooks.ToDictionary(w => w.Key, w => w.Value.ToWebhook())
        };
    }

    /// <summary>
    /// Mirror of ToWebhookConfiguration, with keys kept and values converted through ToWebhookDto.
    /// </summary>
    public static WebhookConfigurationDto ToWebhookConfigurationDto(this WebhookConfiguration config)
    {
        return new WebhookConfigurationDto()
        {
            Webhooks = config.Webhooks.ToDictionary(w => w.Key, w => w.Value.ToWebhookDto())
        };
    }

}
