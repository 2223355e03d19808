/*
 * Converts incoming DTOs for clients, identity resources, protected resources and scopes into the
 * service-layer entity types, and turns stored ApiResource and Client entities into new full or
 * slimmed-down copies. Every method is a stateless extension method that copies fields one to one,
 * with a few shared habits: URI strings are trimmed, and a null collection usually becomes an
 * empty list or dictionary, so callers can enumerate the result without null checks.
 * ToNewGenericWizardClient is the entry point for creating a client and hands SAML and WS-Fed
 * requests to their own builders.
 */
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using GalviZa.Manager.Models;
using GalviZa.Manager.Models.SAML;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers;

public static class DuendeDtoMappers
{
    /// <summary>
    /// Picks the builder from dto.ClientType rather than from the object's runtime type, so a DTO
    /// whose ClientType says Saml or WsFed must really be the matching subclass or the cast below
    /// throws InvalidCastException.
    /// </summary>
    public static NewGenericWizardClient ToNewGenericWizardClient(this CreateClientDto dto)
    {
        if (dto.ClientType == GenericClientType.Saml)
        {
            // The SAML and WS-Fed builders do not assign ClientType or Secrets, so on these two
            // paths those members keep the defaults of the returned types.
            return ((SamlCreateClientDto)dto).ToNewSamlWizardClient();
        }

        if (dto.ClientType == GenericClientType.WsFed)
        {
            return ((WsFedCreateClientDto)dto).ToNewWsFedWizardClient();
        }

        // Every other client type lands here: the common fields plus ClientType and Secrets are
        // copied. Each secret DTO goes through ToService, and a null secret list becomes an empty
        // one.
        return new NewGenericWizardClient
        {
            ClientType = dto.ClientType,
            ClientId = dto.ClientId,
            ClientName = dto.ClientName,
            ClientUri = dto.ClientUri?.Trim(),
            LogoUri = dto.LogoUri?.Trim(),
            Description = dto.Description,
            RequireConsent = dto.RequireConsent,
            CibaLifetime = dto.CibaLifetime,
            PollingInterval = dto.PollingInterval,
            RedirectUris = dto.RedirectUris?.Select(x => x.Trim()).ToList() ?? [],
            PostLogoutRedirectUris = dto.PostLogoutRedirectUris?.Select(x => x.Trim()).ToList() ?? [],
            AllowedScopes = dto.AllowedScopes?.ToList() ?? [],
            AllowedCorsOrigins = dto.AllowedCorsOrigins?.ToList() ?? [],
            Secrets = dto.ClientSecrets?.Select(s => s.ToService()).ToList() ?? []
        };
    }

    /// <summary>
    /// Copies the same common fields as the generic path and adds three endpoint groups (ACS, SLO,
    /// ARS). In each group the endpoint and binding strings are trimmed and the index is copied
    /// unchanged.
    /// </summary>
    public static NewSamlWizardClient ToNewSamlWizardClient(this SamlCreateClientDto dto)
    {
        return new NewSamlWizardClient
        {
            ClientId = dto.ClientId,
            ClientName = dto.ClientName,
            ClientUri = dto.ClientUri?.Trim(),
            LogoUri = dto.LogoUri?.Trim(),
            Description = dto.Description,
            RequireConsent = dto.RequireConsent,
            CibaLifetime = dto.CibaLifetime,
            PollingInterval = dto.PollingInterval,
            RedirectUris = dto.RedirectUris?.Select(x => x.Trim()).ToList() ?? [],
            PostLogoutRedirectUris = dto.PostLogoutRedirectUris?.Select(x => x.Trim()).ToList() ?? [],
            AllowedScopes = dto.AllowedScopes?.ToList() ?? [],
            AllowedCorsOrigins = dto.AllowedCorsOrigins?.ToList() ?? [],
            ACSEndpoint = dto.ACSEndpoint?.Trim(),
            ACSBindingType = dto.ACSBindingType?.Trim(),
            ACSEndpointIndex = dto.ACSEndpointIndex,
            SLOEndpoint = dto.SLOEndpoint?.Trim(),
            SLOBindingType = dto.SLOBindingType?.Trim(),
            SLOEndpointIndex = dto.SLOEndpointIndex,
            ARSEndpoint = dto.ARSEndpoint?.Trim(),
            ARSBindingType = dto.ARSBindingType?.Trim(),
            ARSEndpointIndex = dto.ARSEndpointIndex
        };
    }
    
    /// <summary>
    /// Copies only the common fields; nothing specific to WS-Fed is read from the DTO.
    /// </summary>
    public static NewWsFedWizardClient ToNewWsFedWizardClient(this WsFedCreateClientDto dto)
    {
        return new NewWsFedWizardClient
        {
            ClientId = dto.ClientId,
            ClientName = dto.ClientName,
            ClientUri = dto.ClientUri?.Trim(),
            LogoUri = dto.LogoUri?.Trim(),
            Description = dto.Description,
            RequireConsent = dto.RequireConsent,
            CibaLifetime = dto.CibaLifetime,
            PollingInterval = dto.PollingInterval,
            RedirectUris = dto.RedirectUris?.Select(x => x.Trim()).ToList() ?? [],
            PostLogoutRedirectUris = dto.PostLogoutRedirectUris?.Select(x => x.Trim()).ToList() ?? [],
            AllowedScopes = dto.AllowedScopes?.ToList() ?? [],
            AllowedCorsOrigins = dto.AllowedCorsOrigins?.ToList() ?? []
        };
    }

    /// <summary>
    /// Builds a complete DuendeClient from an edit DTO, carrying over Id and every setting, so the
    /// result stands for an existing client rather than a new one.
    /// </summary>
    public static DuendeClient ToDuendeClient(this ClientDto dto)
    {
        return new DuendeClient
        {
            Id = dto.Id,
            Enabled = dto.Enabled,
            ClientId = dto.ClientId,
            ProtocolType = dto.ProtocolType,
            ClientSecrets = dto.ClientSecrets?.Select(s => s?.ToService()).ToList() ?? [],
            RequireClientSecret = dto.RequireClientSecret,
            ClientName = dto.ClientName,
            Description = dto.Description,
            ClientUri = dto.ClientUri?.Trim(),
            LogoUri = dto.LogoUri?.Trim(),
            RequireConsent = dto.RequireConsent,
            AllowRememberConsent = dto.AllowRememberConsent,
            AllowedGrantTypes = dto.AllowedGrantTypes?.ToList() ?? [],
            RequirePkce = dto.RequirePkce,
            AllowPlainTextPkce = dto.AllowPlainTextPkce,
            AllowAccessTokensViaBrowser = dto.AllowAccessTokensViaBrowser,
            RequireDPoP = dto.RequireDPoP,
            DPoPValidationMode = dto.DPoPValidationMode,
            DPoPClockSkew = TimeSpan.FromSeconds(dto.DPoPClockSkew),
            InitiateLoginUri = dto.InitiateLoginUri,
            RedirectUris = dto.RedirectUris?.Select(x => x.Trim()).ToList() ?? [],
            PostLogoutRedirectUris = dto.PostLogoutRedirectUris?.Select(x => x.Trim()).ToList() ?? [],
            FrontChannelLogoutUri = dto.FrontChannelLogoutUri?.Trim(),
            FrontChannelLogoutSessionRequired = dto.FrontChannelLogoutSessionRequired,
            AllowOfflineAccess = dto.AllowOfflineAccess,
            AllowedScopes = dto.AllowedScopes?.ToList() ?? [],
            AlwaysIncludeUserClaimsInIdToken = dto.AlwaysIncludeUserClaimsInIdToken,
            IdentityTokenLifetime = dto.IdentityTokenLifetime,
            AccessTokenLifetime = dto.AccessTokenLifetime,
            AuthorizationCodeLifetime = dto.AuthorizationCodeLifetime,
            AbsoluteRefreshTokenLifetime = dto.AbsoluteRefreshTokenLifetime,
            SlidingRefreshTokenLifetime = dto.SlidingRefreshTokenLifetime,
            RefreshTokenUsage = dto.RefreshTokenUsage,
            UpdateAccessTokenClaimsOnRefresh = dto.UpdateAccessTokenClaimsOnRefresh,
            RefreshTokenExpiration = dto.RefreshTokenExpiration,
            AccessTokenType = dto.AccessTokenType,
            EnableLocalLogin = dto.EnableLocalLogin,
            IdentityProviderRestrictions = dto.IdentityProviderRestrictions?.ToList() ?? [],
            IncludeJwtId = dto.IncludeJwtId,
            Claims = dto.Claims?.Select(c => new Claim(c.Type, c.Value)).ToList() ?? [],
            AlwaysSendClientClaims = dto.AlwaysSendClientClaims,
            ClientClaimsPrefix = dto.ClientClaimsPrefix,
            AllowedCorsOrigins = dto.AllowedCorsOrigins?.ToList() ?? [],
            Properties = dto.Properties?.ToDictionary(p => p.Key, p => p.Value) ?? [],
            PairWiseSubjectSalt = dto.PairWiseSubjectSalt,
            ConsentLifetime = dto.ConsentLifetime,
            BackChannelLogoutSessionRequired = dto.BackChannelLogoutSessionRequired,
            BackChannelLogoutUri = dto.BackChannelLogoutUri?.Trim(),
            NonEditable = dto.NonEditable,
            DeviceCodeLifetime = dto.DeviceCodeLifetime ?? 0,
            UserCodeType = dto.UserCodeType,
            UserSsoLifetime = dto.UserSSOLifetime,
            CibaLifetime = dto.CibaLifetime,
            PollingInterval = dto.PollingInterval,
            ClientType = dto.ClientType,
            AllowedIdentityTokenSigningAlgorithms = dto.AllowedIdentityTokenSigningAlgorithms?.ToList() ?? [],
            RequirePushedAuthorization = dto.RequirePushedAuthorization,
            PushedAuthorizationLifetime = dto.PushedAuthorizationLifetime
        };
    }

    /// <summary>
    /// Maps the create request, so only name, display name, description and claims are set; Id and
    /// the flags keep the defaults of DuendeIdentityResource. A null claim list becomes empty.
    /// </summary>
    public static DuendeIdentityResource ToDuendeIdentityResource(this CreateIdentityResourceDto dto)
    {
        return new DuendeIdentityResource
        {
            Name = dto.Name,
            DisplayName = dto.DisplayName,
            Description = dto.Description,
            UserClaims = dto.AllowedClaims ?? []
        };
    }

    /// <summary>
    /// Maps the edit request with Id and all flags. AllowedClaims is assigned as is, without the
    /// empty-list fallback used in the create overload, so a null here stays null.
    /// </summary>
    public static DuendeIdentityResource ToDuendeIdentityResource(this IdentityResourceDto dto)
    {
        return new DuendeIdentityResource
        {
            Id = dto.Id,
            Name = dto.Name,
            DisplayName = dto.DisplayName,
            Description = dto.Description,
            Enabled = dto.Enabled,
            Required = dto.Required,
            Emphasize = dto.Emphasize,
            ShowInDiscoveryDocument = dto.ShowInDiscoveryDocument,
            UserClaims = dto.AllowedClaims,
            Properties = dto.Properties?.ToDictionary(p => p.Key, p => p.Value) ?? [],
            NonEditable = dto.NonEditable
        };
    }

    /// <summary>
    /// Create request for a protected resource: no Id, scopes or properties are set, and each
    /// resource secret is converted with ToService, with null meaning no secrets.
    /// </summary>
    public static DuendeApiResource ToDuendeApiResource(this CreateProtectedResourceDto dto)
    {
        return new DuendeApiResource()
        {
            Name = dto.Name,
            DisplayName = dto.DisplayName,
            Description = dto.Description,
            UserClaims = dto.AllowedClaims,
            ApiSecrets = dto.ResourceSecrets?.Select(s => s.ToService()).ToList() ?? []
        };
    }

    /// <summary>
    /// Scopes are reduced to their names, so only the name of each scope DTO reaches the entity and
    /// its other fields are dropped.
    /// </summary>
    public static DuendeApiResource ToDuendeApiResource(this ProtectedResourceDto dto)
    {
        return new DuendeApiResource()
        {
            Id = dto.Id,
            Name = dto.Name,
            DisplayName = dto.DisplayName,
            Description = dto.Description,
            Enabled = dto.Enabled,
            NonEditable = dto.NonEditable,
            Scopes = dto.Scopes?.Select(s => s.Name).ToList() ?? [],
            ApiSecrets = dto.Secrets?.Select(s => s.ToService()).ToList() ?? [],
            Properties = dto.Properties?.ToDictionary(p => p.Key, p => p.Value) ?? [],
            AllowedAccessTokenSigningAlgorithms = dto.AllowedAccessTokenSigningAlgorithms,
            UserClaims = dto.AllowedClaims,
            RequireResourceIndicator = dto.RequireResourceIndicator
        };
    }

    /// <summary>
    /// Produces a new DuendeApiResource from an existing one, including NormalizedName and Created,
    /// which the DTO overloads never set.
    /// </summary>
    public static DuendeApiResource ToDuendeApiResource(this ApiResource resource)
    {
        // The parameter is typed as ApiResource, but the method needs a DuendeApiResource
        // instance; any other runtime type throws InvalidCastException here.
        var apiResource = (DuendeApiResource)resource;

        return new DuendeApiResource()
        {
            Id = apiResource.Id,
            Name = apiResource.Name,
            NormalizedName = apiResource.NormalizedName,
            DisplayName = apiResource.DisplayName,
            Enabled = apiResource.Enabled,
            Description = apiResource.Description,
            NonEditable = apiResource.NonEditable,
            Properties = apiResource.Properties?.ToDictionary(p => p.Key, p =>p.Value) ?? [],
            UserClaims = apiResource.UserClaims?.ToList() ?? [],
            Scopes = apiResource.Scopes?.ToList() ?? [],
            ApiSecrets = apiResource.ApiSecrets?.Select(s => new Secret()
            {
                Id = s.Id,
                Type = s.Type,
                Value = s.Value,
                Description = s.Description,
                Expiration = s.Expiration,
            }).ToList() ?? [],
            Created = apiResource.Created,
            AllowedAccessTokenSigningAlgorithms = apiResource.AllowedAccessTokenSigningAlgorithms?.ToList() ?? [],
            RequireResourceIndicator = apiResource.RequireResourceIndicator
        };
    }

    /// <summary>
    /// Copies a scope DTO field for field, turning its properties into a dictionary; UserClaims is
    /// passed through without a null fallback.
    /// </summary>
    public static DuendeScope ToDuendeScope(this ScopeDto dto)
    {
        return new DuendeScope
        {
            Id = dto.Id,
            Name = dto.Name,
            DisplayName = dto.DisplayName,
            Description = dto.Description,
            Required = dto.Required,
            Emphasize = dto.Emphasize,
            ShowInDiscoveryDocument = dto.ShowInDiscoveryDocument,
            IsFinalInstanceOnResource = dto.IsFinalInstanceOnResource,
            UserClaims = dto.UserClaims,
            Properties = dto.Properties?.ToDictionary(x => x.Key, x => x.Value) ?? []
        };
    }

    /// <summary>
    /// Keeps only id, name, display name and description, giving a small object that does not carry
    /// secrets, scopes or claims.
    /// </summary>
    public static DuendeLightweightApiResource ToDuendeLightweightApiResource(this ApiResource resource)
    {
        return new DuendeLightweightApiResource
        {
            Id = resource.Id,
            Name = resource.Name,
            DisplayName = resource.DisplayName,
            Description = resource.Description
        };
    }

    /// <summary>
    /// The client's ClientName becomes DisplayName here; everything except id, client id and
    /// description is left out.
    /// </summary>
    public static DuendeLightweightClient ToDuendeLightweightClient(this Entities.Services.Client client)
    {
        return new DuendeLightweightClient
        {
            Id = client.Id,
            ClientId = client.ClientId,
            DisplayName = client.ClientName,
            Description = client.Description
        };
    }
}
