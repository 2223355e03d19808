/*
 * Client entity whose defaults are taken from a newly constructed Duende IdentityServer Client
 * model, plus the CIBA lifetime and polling interval settings that the base entity lacks. Both
 * constructors first run the matching base constructor, so the parameterless one gets a new GUID
 * Id and the other sets ClientType; each then calls InitializeDefaults. ToDtoExtended adds the two
 * extra settings to the DTO built by the base ToDto.
 */
using System.Linq;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.Models;
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

public sealed class DuendeClient : Client
{
    public DuendeClient(GenericClientType clientType) : base(clientType)
    {
        InitializeDefaults();
    }

    public DuendeClient()
    {
        InitializeDefaults();
    }


    /// <summary>
    /// Copies each default from a throwaway Duende Client onto this entity. Id and ClientType are
    /// not touched, so the values set by the base constructor survive. Secrets become local Secret
    /// objects with type, value, description and expiration. Duende claims become
    /// System.Security.Claims.Claim objects with only type and value. Collections are copied with
    /// ToList, and Duende enums are converted through ToInternalEnum.
    /// </summary>
    protected override void InitializeDefaults()
    {
        var c = new global::Duende.IdentityServer.Models.Client();
           
        Enabled = c.Enabled;
        ClientId = c.ClientId;
        ProtocolType = c.ProtocolType;
        ClientSecrets = c.ClientSecrets.Select(x => new Secret()
        {
            Type = x.Type, Value = x.Value, Description = x.Description, Expiration = x.Expiration
        }).ToList();
        RequireClientSecret = c.RequireClientSecret;
        ClientName = c.ClientName;
        LogoUri = c.LogoUri;
        RequireConsent = c.RequireConsent;
        AllowRememberConsent = c.AllowRememberConsent;
        AllowedGrantTypes = c.AllowedGrantTypes.ToList();
        RequirePkce = c.RequirePkce;
        AllowPlainTextPkce = c.AllowPlainTextPkce;
        AllowAccessTokensViaBrowser = c.AllowAccessTokensViaBrowser;
        RedirectUris = c.RedirectUris.ToList();
        PostLogoutRedirectUris = c.PostLogoutRedirectUris.ToList();
        FrontChannelLogoutUri = c.FrontChannelLogoutUri;
        FrontChannelLogoutSessionRequired = c.FrontChannelLogoutSessionRequired;
        AllowOfflineAccess = c.AllowOfflineAccess;
        AllowedScopes = c.AllowedScopes.ToList();
        AlwaysIncludeUserClaimsInIdToken = c.AlwaysIncludeUserClaimsInIdToken;
        IdentityTokenLifetime = c.IdentityTokenLifetime;
        AccessTokenLifetime = c.AccessTokenLifetime;
        AuthorizationCodeLifetime = c.AuthorizationCodeLifetime;
        AbsoluteRefreshTokenLifetime = c.AbsoluteRefreshTokenLifetime;
        SlidingRefreshTokenLifetime = c.SlidingRefreshTokenLifetime;
        RefreshTokenUsage = c.RefreshTokenUsage.ToInternalEnum();
        UpdateAccessTokenClaimsOnRefresh = c.UpdateAccessTokenClaimsOnRefresh;
        RefreshTokenExpiration = c.RefreshTokenExpiration.ToInternalEnum();
        AccessTokenType = c.AccessTokenType.ToInternalEnum();
        EnableLocalLogin = c.EnableLocalLogin;
        IdentityProviderRestrictions = c.IdentityProviderRestrictions.ToList();
        IncludeJwtId = c.IncludeJwtId;
        Claims = c.Claims.Select(x => new System.Security.Claims.Claim(x.Type, x.Value)).ToList();
        AlwaysSendClientClaims = c.AlwaysSendClientClaims;
        AllowedCorsOrigins = c.AllowedCorsOrigins.ToList();
        BackChannelLogoutUri = c.BackChannelLogoutUri;
        BackChannelLogoutSessionRequired = c.BackChannelLogoutSessionRequired;
        ConsentLifetime = c.ConsentLifetime;
        PairWiseSubjectSalt = c.PairWiseSubjectSalt;
        Properties = c.Properties;
            
        DeviceCodeLifetime = c.DeviceCodeLifetime;
        AllowedIdentityTokenSigningAlgorithms = c.AllowedIdentityTokenSigningAlgorithms;
        CibaLifetime = c.CibaLifetime;
        PollingInterval = c.PollingInterval;
        RequireDPoP = c.RequireDPoP;
        // A direct cast keeps the numeric value, so the local DPoP mode enum maps correctly only
        // while its members keep the same numbers as Duende's.
        DPoPValidationMode = (DuendeDPoPTokenExpirationValidationMode)c.DPoPValidationMode;
        DPoPClockSkew = c.DPoPClockSkew;
        InitiateLoginUri = c.InitiateLoginUri;
        RequirePushedAuthorization = c.RequirePushedAuthorization;
        PushedAuthorizationLifetime = c.PushedAuthorizationLifetime;
    }

    public int? CibaLifetime { get; set; }
    public int? PollingInterval { get; set; }

    

    /// <summary>
    /// Runs after the base mapping in ToDto and writes the two Duende-only lifetime settings, which
    /// the base Client has no properties for.
    /// </summary>
    protected override ClientDto ToDtoExtended(ClientDto dto)
    {
        dto.CibaLifetime = this.CibaLifetime;
        dto.PollingInterval = this.PollingInterval;
        return dto;
    }
}
