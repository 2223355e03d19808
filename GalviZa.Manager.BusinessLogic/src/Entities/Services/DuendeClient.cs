/*
 * Builds a client entity preloaded with the defaults of a freshly constructed Duende
 * IdentityServer Client model. Each constructor runs the base constructor and then
 * InitializeDefaults, which copies the model's settings across, turns its collections into new
 * lists, rebuilds secrets and claims item by item, and maps token enums through
 * DuendeTokenEnumMappers. The class adds two CIBA settings, which ToDtoExtended writes onto the
 * DTO after the base ToDto fills the shared fields.
 */
using Duende.IdentityServer.Models;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.Models;
using Microsoft.Extensions.Primitives;
using System.Linq;
using System.Security.Claims;
using Client = Duende.IdentityServer.Models.Client;
using ClientClaim = Duende.IdentityServer.Models.ClientClaim;
using Secret = Duende.IdentityServer.Models.Secret;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

/// <summary>
/// Entity based on Duende's built in client
/// </summary>
public sealed class DuendeClient
	: Client
{
	// 
	// Summary:
	//     Gets or sets the CIBA lifetime.
	public int? CibaLifetime { get; set; }

	// 
	// Summary:
	//     Gets or sets the polling interval seconds for CIBA.
	public int? PollingInterval { get; set; }

	/// <inheritdoc/>
	public DuendeClient(GenericClientType clientType) : base(clientType)
  {
		// This runs after base(clientType) has stored the type, and InitializeDefaults never sets
		// ClientType, so the value passed in survives.
		InitializeDefaults();
	}

	/// <inheritdoc/>
	public DuendeClient() : base()
  {
    // Without this call, a parameterless instance would keep the base's zero, false and null
    // values instead of Duende's defaults.
    InitializeDefaults();
  }

	/// <inheritdoc/>
	protected override void InitializeDefaults()
  {

		// The global:: prefix is needed because a bare Client here resolves to the abstract base
		// class in this namespace, not to Duende's model.
		var obj = new global::Duende.IdentityServer.Models.Client();

		this.Enabled = obj.Enabled;
		this.ClientId = obj.ClientId;
		this.ProtocolType = obj.ProtocolType;
		// Each default secret is rebuilt as a new Secret from its type, value, description and
		// expiration.
		this.ClientSecrets = obj.ClientSecrets.Select(x => new Secret()
		{
			Type = x.Type,
			Value = x.Value,
			Description = x.Description,
			Expiration = x.Expiration
		}).ToList();
		this.RequireClientSecret = obj.RequireClientSecret;
		this.ClientName = obj.ClientName;
		this.LogoUri = obj.LogoUri;
		this.RequireConsent = obj.RequireConsent;
		this.AllowRememberConsent = obj.AllowRememberConsent;
		this.AllowedGrantTypes = obj.AllowedGrantTypes.ToList();
		this.RequirePkce = obj.RequirePkce;
		this.AllowPlainTextPkce = obj.AllowPlainTextPkce;
		this.AllowAccessTokensViaBrowser = obj.AllowAccessTokensViaBrowser;
		this.RedirectUris = obj.RedirectUris.ToList();
		this.PostLogoutRedirectUris = obj.PostLogoutRedirectUris.ToList();
		this.FrontChannelLogoutUri = obj.FrontChannelLogoutUri;
		this.FrontChannelLogoutSessionRequired = obj.FrontChannelLogoutSessionRequired;
		this.AllowOfflineAccess = obj.AllowOfflineAccess;
		this.AllowedScopes = obj.AllowedScopes.ToList();
		this.AlwaysIncludeUserClaimsInIdToken = obj.AlwaysIncludeUserClaimsInIdToken;
		this.IdentityTokenLifetime = obj.IdentityTokenLifetime;
		this.AccessTokenLifetime = obj.AccessTokenLifetime;
		this.AuthorizationCodeLifetime = obj.AuthorizationCodeLifetime;
		this.AbsoluteRefreshTokenLifetime = obj.AbsoluteRefreshTokenLifetime;
		this.SlidingRefreshTokenLifetime = obj.SlidingRefreshTokenLifetime;
		// Duende's enum values pass through ToInternalEnum to become the enum types the base class
		// declares, as do RefreshTokenExpiration and AccessTokenType below.
		this.RefreshTokenUsage = Logic.Mappers.IdentityServerDuendeMappers.DuendeTokenEnumMappers.ToInternalEnum(obj.RefreshTokenUsage);
		this.UpdateAccessTokenClaimsOnRefresh = obj.UpdateAccessTokenClaimsOnRefresh;
		this.RefreshTokenExpiration = Logic.Mappers.IdentityServerDuendeMappers.DuendeTokenEnumMappers.ToInternalEnum(obj.RefreshTokenExpiration);
		this.AccessTokenType = Logic.Mappers.IdentityServerDuendeMappers.DuendeTokenEnumMappers.ToInternalEnum(obj.AccessTokenType);
		this.EnableLocalLogin = obj.EnableLocalLogin;
		this.IdentityProviderRestrictions = obj.IdentityProviderRestrictions.ToList();
		this.IncludeJwtId = obj.IncludeJwtId;
		this.Claims = obj.Claims.Select(x => new Claim(x.Type, x.Value)).ToList();
		this.AlwaysSendClientClaims = obj.AlwaysSendClientClaims;
		this.AllowedCorsOrigins = obj.AllowedCorsOrigins.ToList();
		this.BackChannelLogoutUri = obj.BackChannelLogoutUri;
		this.BackChannelLogoutSessionRequired = obj.BackChannelLogoutSessionRequired;
		this.ConsentLifetime = obj.ConsentLifetime;
		this.PairWiseSubjectSalt = obj.PairWiseSubjectSalt;
		// Unlike the lists above, Properties and the signing algorithms below take Duende's
		// collections as they are, with no ToList.
		this.Properties = obj.Properties;
		this.DeviceCodeLifetime = obj.DeviceCodeLifetime;
		this.AllowedIdentityTokenSigningAlgorithms = obj.AllowedIdentityTokenSigningAlgorithms;

		this.CibaLifetime = obj.CibaLifetime;
		this.PollingInterval = obj.PollingInterval;
		this.RequireDPoP = obj.RequireDPoP;
		this.DPoPValidationMode = obj.DPoPValidationMode;
		this.DPoPClockSkew = obj.DPoPClockSkew;
		this.InitiateLoginUri = obj.InitiateLoginUri;
		this.RequirePushedAuthorization = obj.RequirePushedAuthorization;
		this.PushedAuthorizationLifetime = obj.PushedAuthorizationLifetime;
  }

	/// <inheritdoc/>
	protected override ClientDto ToDtoExtended(ClientDto dto)
	{
		// The base ToDto calls this as its last step, so these two fields are added after all the
		// shared ones are set.
		dto.CibaLifetime = CibaLifetime;
		dto.PollingInterval = PollingInterval;
		return dto;
	}
}
