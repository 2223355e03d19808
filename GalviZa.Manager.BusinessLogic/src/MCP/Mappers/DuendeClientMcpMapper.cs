/*
 * Converts a stored DuendeClient into an MCP DTO whose shape depends on the client type, such as
 * server-side, machine, native, browser, SAML or WS-Federation. MapToMcpDto first fetches protocol
 * data held outside the client record. For a SAML client, it asks the SAML configuration service
 * for the service provider, but only when the database reports SAML capability. For a
 * WS-Federation client, it asks the relying-party service for the relying party. When that data is
 * missing it adds a warning to the caller's list. It then switches on ClientType and fills the
 * matching DTO from small private section mappers, each reading only the client or the fetched
 * protocol object and returning a new section object. MapResources is the only asynchronous
 * mapper, because it queries the identity-resource service once per scope to sort scopes into
 * identity and protected resources. Secret values are replaced by a fixed mask, and a null source
 * collection becomes a null list.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using System.Security.Claims;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.WsFed;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.SAML.Sections;
using GalviZa.Manager.Models.SAML;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.MCP.Mappers;

/// <summary>
/// Holds no state beyond its injected services, so one instance can map any number of clients, and
/// each call builds fresh DTO objects.
/// </summary>
public class DuendeClientMcpMapper : IDuendeClientMcpMapper
{
    /// <summary>
    /// Resolves a scope name to an identity resource; in MapResources, a non-null result is what
    /// classifies a scope as an identity scope.
    /// </summary>
    private readonly IIdentityResourceService _identityResourceService;
    /// <summary>
    /// Supplies SAML service-provider data, looked up by the client's database Id and used only for
    /// SAML clients.
    /// </summary>
    private readonly IConfigureSamlServiceProvider _configSamlServiceProvider;
    /// <summary>
    /// Supplies WS-Federation relying-party data, looked up by the client's database Id for WsFed
    /// clients.
    /// </summary>
    private readonly IRelyingPartyService _relyingPartyService;
    /// <summary>
    /// Gates the SAML lookup: when IsSamlCapable returns false, no SAML query is made and no
    /// warning is added, so a SAML client maps with null SAML settings.
    /// </summary>
    private readonly IDatabaseValidator _databaseValidator;

    /// <summary>
    /// Stores the collaborators as given without checking them, so a null service fails only when a
    /// mapping path first uses it.
    /// </summary>
    public DuendeClientMcpMapper(IIdentityResourceService identityResourceService, IConfigureSamlServiceProvider configSamlServiceProvider, IRelyingPartyService relyingPartyService, IDatabaseValidator databaseValidator)
    {
        _identityResourceService = identityResourceService;
        _configSamlServiceProvider = configSamlServiceProvider;
        _relyingPartyService = relyingPartyService;
        _databaseValidator = databaseValidator;
    }

    /// <summary>
    /// Builds the DTO for one client. The warnings list belongs to the caller and is only appended
    /// to, and only when SAML or WS-Federation data cannot be found. The runtime type of the result
    /// follows ClientType, so callers that need type-specific sections must test that type.
    /// Example: a WsFed client whose relying party is missing yields a WsFedClientMcpDto with
    /// WsFederationSettings null, plus one warning naming its ClientId.
    /// </summary>
    public async Task<BaseClientMcpDto> MapToMcpDto(DuendeClient clientSource, List<string> warnings)
    {
        // Stays null unless the SAML lookup runs and finds a provider; the Saml arm passes it to
        // MapSaml, which turns null into a null section.
        ISamlServiceProvider? samlConfig = null;
        // Stays null for every type but WsFed; it is unwrapped into relyingPartyData before the
        // switch.
        GetRelyingPartyResult? wsFedConfig = null;

        // The SAML branch runs only when both conditions hold. A SAML client on a database without
        // SAML capability falls to the else-if, which does not match because its type is not
        // WsFed, so both lookups are skipped without a warning.
        if (clientSource.ClientType == GenericClientType.Saml && _databaseValidator.IsSamlCapable())
        {
            // The lookup is keyed by the client's numeric database Id; the ClientId string appears
            // only in the warning text.
            samlConfig = await _configSamlServiceProvider.FindServiceProviderByClientDbId(clientSource.Id);
            // A null result only produces a warning; mapping goes on and the Saml arm later yields
            // SamlSettings null.
            if (samlConfig is null)
            {
                warnings.Add($"SAML Service Provider data not found for client ID '{clientSource.ClientId}'.");
            }
        }
        else if (clientSource.ClientType == GenericClientType.WsFed)
        {
            // The result object can come back without its RelyingParty, so both levels are checked
            // below.
            wsFedConfig = await _relyingPartyService.FindByClientDbId(clientSource.Id);
            // A null result and a result with a null RelyingParty both count as not found, and
            // either gives exactly one warning.
            if (wsFedConfig == null || wsFedConfig.RelyingParty is null) 
            {
                // Quotes the ClientId string rather than the database Id used for the lookup.
                warnings.Add($"WS-Federation Relying Party data not found for client ID '{clientSource.ClientId}'.");
            }
        }

        // Unwrapped once here, so the WsFed arm passes a plain, possibly null, RelyingParty to
        // MapWsFed.
        RelyingParty? relyingPartyData = wsFedConfig?.RelyingParty;

        // Each arm builds a different DTO from a different subset of section mappers. A section
        // missing from an arm is not set by this mapper, for example SecretsSettings for
        // BrowserBased, or ApplicationUrls for Machine and CIBAMachine. Arms using
        // MapBaseAuthenticationRequest emit grant types only, while those using
        // MapAuthenticationRequest add the PKCE and pushed-authorization fields. The discard arm
        // catches any ClientType not listed and fills every OAuth section, but neither SAML nor
        // WS-Federation settings.
        return clientSource.ClientType switch
                {
                    (GenericClientType.ServerSidePKCE) => new ServerSideClientMcpDto
                    {
                        Id = clientSource.Id,
                        Details = MapDetails(clientSource),
                        Resources = await MapResources(clientSource),
                        ApplicationUrls = MapApplicationUrls(clientSource),
                        SecretsSettings = MapSecrets(clientSource),
                        AuthenticationRequestsSettings = MapBaseAuthenticationRequest(clientSource),
                        ConsentSettings = MapConsent(clientSource),
                        TokensSettings = MapToken(clientSource),
                        RefreshTokensSettings = MapRefreshToken(clientSource),
                        SingleSignOutSettings = MapSingleSignOut(clientSource),
                        ClaimsSettings = MapClaims(clientSource),
                        IdentityProvidersSettings = MapIdentityProviders(clientSource),
                        OthersSettings = MapOthers(clientSource)
                    },

                    (GenericClientType.ServerSide) => new ServerSideClientMcpDto
                    {
                        Id = clientSource.Id,
                        Details = MapDetails(clientSource),
                        Resources = await MapResources(clientSource),
                        ApplicationUrls = MapApplicationUrls(clientSource),
                        SecretsSettings = MapSecrets(clientSource),
                        AuthenticationRequestsSettings = MapAuthenticationRequest(clientSource),
                        ConsentSettings = MapConsent(clientSource),
                        TokensSettings = MapToken(clientSource),
                        RefreshTokensSettings = MapRefreshToken(clientSource),
                        SingleSignOutSettings = MapSingleSignOut(clientSource),
                        ClaimsSettings = MapClaims(clientSource),
                        IdentityProvidersSettings = MapIdentityProviders(clientSource),
                        OthersSettings = MapOthers(clientSource)
                    },



                    (GenericClientType.Machine) => new MachineClientMcpDto
                    {
                        Id = clientSource.Id,
                        Details = MapDetails(clientSource),
                        Resources = await MapResources(clientSource),
                        SecretsSettings = MapSecrets(clientSource),
                        AuthenticationRequestsSettings = MapBaseAuthenticationRequest(clientSource),
                        TokensSettings = MapToken(clientSource),
                        ClaimsSettings = MapClaims(clientSource),
                        DpopSettings = MapDpop(clientSource),
                        OthersSettings = MapBaseOthers(clientSource)
                    },

                    (GenericClientType.CIBAMachine) => new CibaClientMcpDto
                    {
                        Id = clientSource.Id,
                        Details = MapDetails(clientSource),
                        Resources = await MapResources(clientSource),
                        SecretsSettings = MapSecrets(clientSource),
                        CibaSettings = MapCiba(clientSource),
                        AuthenticationRequestsSettings = MapBaseAuthenticationRequest(clientSource),
                        TokensSettings = MapToken(clientSource),
                        ClaimsSettings = MapClaims(clientSource),
                        DpopSettings = MapDpop(clientSource),
                        OthersSettings = MapOthers(clientSource)
                    },

                    (GenericClientType.Native) => new NativeClientMcpDto
                    {
                        Id = clientSource.Id,
                        Details = MapDetails(clientSource),
                        Resources = await MapResources(clientSource),
                        ApplicationUrls = MapApplicationUrls(clientSource),
                        SecretsSettings = MapSecrets(clientSource),
                        AuthenticationRequestsSettings = MapBaseAuthenticationRequest(clientSource),
                        ConsentSettings = MapConsent(clientSource),
                        TokensSettings = MapToken(clientSource),
                        RefreshTokensSettings = MapRefreshToken(clientSource),
                        SingleSignOutSettings = MapSingleSignOut(clientSource),
                        ClaimsSettings = MapClaims(clientSource),
                        IdentityProvidersSettings = MapIdentityProviders(clientSource),
                        DpopSettings = MapDpop(clientSource),
                        OthersSettings = MapOthers(clientSource)
                    },

                    (GenericClientType.NativePKCE) => new NativeClientMcpDto
                    {
                        Id = clientSource.Id,
                        Details = MapDetails(clientSource),
                        Resources = await MapResources(clientSource),
                        ApplicationUrls = MapApplicationUrls(clientSource),
                        SecretsSettings = MapSecrets(clientSource),
                        AuthenticationRequestsSettings = MapAuthenticationRequest(clientSource),
                        ConsentSettings = MapConsent(clientSource),
                        TokensSettings = MapToken(clientSource),
                        RefreshTokensSettings = MapRefreshToken(clientSource),
                        SingleSignOutSettings = MapSingleSignOut(clientSource),
                        ClaimsSettings = MapClaims(clientSource),
                        IdentityProvidersSettings = MapIdentityProviders(clientSource),
                        DpopSettings = MapDpop(clientSource),
                        OthersSettings = MapOthers(clientSource)
                    },
                    

                    (GenericClientType.Device) => new DeviceClientMcpDto
                    {
                        Id = clientSource.Id,
                        Details = MapDetails(clientSource),
                        Resources = await MapResources(clientSource),
                        ApplicationUrls = MapApplicationUrls(clientSource),
                        SecretsSettings = MapSecrets(clientSource),
                        AuthenticationRequestsSettings = MapBaseAuthenticationRequest(clientSource),
                        ConsentSettings = MapConsent(clientSource),
                        TokensSettings = MapToken(clientSource),
                        RefreshTokensSettings = MapRefreshToken(clientSource),
                        ClaimsSettings = MapClaims(clientSource),
                        IdentityProvidersSettings = MapIdentityProviders(clientSource),
                        DeviceFlowSettings = MapDeviceFlow(clientSource),
                        OthersSettings = MapOthers(clientSource)
                    },

                    (GenericClientType.BrowserBased) => new BrowserClientMcpDto
                                               {
                                                   Id = clientSource.Id, 
                                                   Details = MapDetails(clientSource),
                                                   Resources = await MapResources(clientSource), 
                                                   ApplicationUrls = MapApplicationUrls(clientSource),
                                                   AuthenticationRequestsSettings = MapAuthenticationRequest(clientSource),
                                                   ConsentSettings = MapConsent(clientSource),
                                                   TokensSettings = MapToken(clientSource),
                                                   SingleSignOutSettings = MapSingleSignOut(clientSource),
                                                   ClaimsSettings = MapClaims(clientSource),
                                                   IdentityProvidersSettings = MapIdentityProviders(clientSource),
                                                   DpopSettings = MapDpop(clientSource),
                                                   OthersSettings = MapOthers(clientSource)
                                               },

                    (GenericClientType.LegacyClientSide) => new LegacyClientMcpDto
                    {
                        Id = clientSource.Id,
                        Details = MapDetails(clientSource),
                        Resources = await MapResources(clientSource),
                        ApplicationUrls = MapApplicationUrls(clientSource),
                        SecretsSettings = MapSecrets(clientSource),
                        AuthenticationRequestsSettings = MapBaseAuthenticationRequest(clientSource),
                        ConsentSettings = MapConsent(clientSource),
                        TokensSettings = MapToken(clientSource),
                        SingleSignOutSettings = MapSingleSignOut(clientSource),
                        ClaimsSettings = MapClaims(clientSource),
                        IdentityProvidersSettings = MapIdentityProviders(clientSource),
                        OthersSettings = MapOthers(clientSource)
                    },


                    

                    (GenericClientType.Saml) => new SamlClientMcpDto
                                                      {
                                                          Id = clientSource.Id,
                                                          Details = MapDetails(clientSource),
                                                          Resources = await MapResources(clientSource),
                                                          SamlSettings = MapSaml(samlConfig),
                                                          IdentityProvidersSettings = MapIdentityProviders(clientSource),
                                                          OthersSettings = MapOthers(clientSource)
                                                      },

                    (GenericClientType.WsFed) => new WsFedClientMcpDto
                                                      {
                                                          Id = clientSource.Id,
                                                          Details = MapDetails(clientSource),
                                                          Resources = await MapResources(clientSource),
                                                          ApplicationUrls = MapApplicationUrls(clientSource),
                                                          WsFederationSettings = MapWsFed(relyingPartyData),
                                                          IdentityProvidersSettings = MapIdentityProviders(clientSource),
                                                          OthersSettings = MapOthers(clientSource)
                                                      },

                    _ => new ClientMcpDto
                                                       {
                                                           Id = clientSource.Id,
                                                           Details = MapDetails(clientSource),
                                                           Resources = await MapResources(clientSource),
                                                           ApplicationUrls = MapApplicationUrls(clientSource),
                                                           SecretsSettings = MapSecrets(clientSource),
                                                           CibaSettings = MapCiba(clientSource),
                                                           AuthenticationRequestsSettings = MapAuthenticationRequest(clientSource),
                                                           ConsentSettings = MapConsent(clientSource),
                                                           TokensSettings = MapToken(clientSource),
                                                           RefreshTokensSettings = MapRefreshToken(clientSource),
                                                           SingleSignOutSettings = MapSingleSignOut(clientSource),
                                                           ClaimsSettings = MapClaims(clientSource),
                                                           IdentityProvidersSettings = MapIdentityProviders(clientSource),
                                                           DeviceFlowSettings = MapDeviceFlow(clientSource),
                                                           DpopSettings = MapDpop(clientSource),
                                                           OthersSettings = MapOthers(clientSource)
                                                       }
                };
    }

    /// <summary>
    /// ClientType is written as the enum member's name through ToString, so
    /// GenericClientType.Machine becomes "Machine".
    /// </summary>
    private ClientDetailsMcpDto MapDetails(DuendeClient source) =>
            new ()
            {
                Enabled = source.Enabled,
                ClientType = source.ClientType.ToString(),
                ClientId = source.ClientId,
                ClientName = source.ClientName,
                Description = source.Description
            };

    /// <summary>
    /// Sorts AllowedScopes into identity and protected resource scopes according to client type.
    /// Only the general branch consults the identity-resource service, awaiting one lookup per
    /// scope in order.
    /// </summary>
    private async Task<ClientResourcesMcpDto> MapResources(DuendeClient source)
    {
        // A list not assigned in a branch stays as the new DTO leaves it, so this method gives
        // WsFed and Saml results no protected-scopes list and Machine results no identity-scopes
        // list.
        var result = new ClientResourcesMcpDto();

        // For SAML and WS-Federation clients, every allowed scope is treated as an identity scope
        // and copied into a new list without any lookup.
        if (source.ClientType is GenericClientType.WsFed || source.ClientType is GenericClientType.Saml)
        {
            result.IdentityResourcesScopes = [];
            result.IdentityResourcesScopes = [.. source.AllowedScopes];
        }
        else if (source.ClientType is GenericClientType.Machine)
        {
            // For Machine clients, every allowed scope is treated as a protected-resource scope,
            // with no lookup.
            result.ProtectedResourcesScopes = [];
            result.ProtectedResourcesScopes = [.. source.AllowedScopes];
        }
        else
        {
            // Both lists start empty here, so a client with no allowed scopes gets two empty lists
            // rather than null ones.
            result.IdentityResourcesScopes = [];
            result.ProtectedResourcesScopes = [];

            // Output order follows AllowedScopes and duplicates are kept. For scopes ["openid",
            // "api1"] where only "openid" resolves, the result is identity ["openid"] and
            // protected ["api1"].
            foreach (var scope in source.AllowedScopes)
            {
                // Each lookup is awaited in turn, so a client with n scopes costs n service calls
                // before the DTO is complete.
                var identityResource = await _identityResourceService.GetByIdentityResourceName(scope);

                if (identityResource is not null)
                {
                    // The stored name comes from the returned resource, not from the scope string
                    // passed in.
                    result.IdentityResourcesScopes.Add(identityResource.Name);
                }
                else
                {
                    // Any scope not found as an identity resource is treated as protected,
                    // including names that match no resource at all.
                    result.ProtectedResourcesScopes.Add(scope);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Copies the three URI collections into new lists with ToList; a null source collection gives
    /// a null list, not an empty one. InitiateLoginUri is copied as is.
    /// </summary>
    private ClientApplicationUrlsMcpDto MapApplicationUrls(DuendeClient source) =>
            new ClientApplicationUrlsMcpDto
            {
                InitiateLoginUri = source.InitiateLoginUri,
                CallbackUrls = source.RedirectUris?.ToList(),
                PostLogoutUrls = source.PostLogoutRedirectUris?.ToList(),
                AllowedCorsPolicyUrls = source.AllowedCorsOrigins?.ToList()
            };

    /// <summary>
    /// Every secret's Value is replaced by the same fixed mask, so the stored secret value never
    /// reaches the DTO, while its description, expiration and type do. With no secrets collection,
    /// Secrets is null.
    /// </summary>
    private ClientSecretsMcpDto MapSecrets(DuendeClient source) =>
            new ClientSecretsMcpDto
            {
                RequireSecret = source.RequireClientSecret,
                Secrets = source.ClientSecrets?.Select(s => new SecretMcpDto
                {
                    Description = s.Description,
                    Value = "**********",
                    Expiration = s.Expiration,
                    Type = s.Type
                }).ToList()
            };

    /// <summary>
    /// Copies the CIBA lifetime and polling interval unchanged; used by the CIBAMachine arm and the
    /// fallback arm.
    /// </summary>
    private ClientCibaMcpDto MapCiba(DuendeClient source) =>
            new ClientCibaMcpDto()
            {
                CibaLifetime = source.CibaLifetime,
                PollingInterval = source.PollingInterval
            };

    /// <summary>
    /// Reduced form carrying grant types only, used by the arms that emit no PKCE or
    /// pushed-authorization settings.
    /// </summary>
    private BaseClientAuthenticationRequestMcpDto MapBaseAuthenticationRequest(DuendeClient source) =>
            new BaseClientAuthenticationRequestMcpDto()
            {
                GrantTypes = source.AllowedGrantTypes?.ToList()
            };

    /// <summary>
    /// Full form: grant types plus the PKCE flags and the pushed-authorization requirement and
    /// lifetime. AllowPlainTextPkce appears under the name AllowPlainTextInPkce.
    /// </summary>
    private ClientAuthenticationRequestMcpDto MapAuthenticationRequest(DuendeClient source) =>
            new ClientAuthenticationRequestMcpDto()
            {
                GrantTypes = source.AllowedGrantTypes?.ToList(),
                RequirePkce = source.RequirePkce,
                AllowPlainTextInPkce = source.AllowPlainTextPkce,
                RequirePushAuthorizationRequests = source.RequirePushedAuthorization,
                ParLifetime = source.PushedAuthorizationLifetime
            };

    /// <summary>
    /// ClientUri and LogoUri appear as DisplayUrl and LogoUrl, and AllowRememberConsent appears as
    /// RememberConsent.
    /// </summary>
    private ClientConsentMcpDto MapConsent(DuendeClient source) =>
            new ClientConsentMcpDto()
            {
                DisplayUrl = source.ClientUri,
                LogoUrl = source.LogoUri,
                RequireConsent = source.RequireConsent,
                RememberConsent = source.AllowRememberConsent,
                ConsentTokenLifetime = source.ConsentLifetime
            };

    /// <summary>
    /// AccessTokenType is written as its enum member name. The lifetime values are copied unchanged
    /// into properties whose names say seconds.
    /// </summary>
    private ClientTokensMcpDto MapToken(DuendeClient source) =>
            new ClientTokensMcpDto()
            {
                IdentityTokenSigningAlgorithms = source.AllowedIdentityTokenSigningAlgorithms?.ToList(),
                IdentityTokenLifetimeInSeconds = source.IdentityTokenLifetime,
                AccessTokenLifetimeInSeconds = source.AccessTokenLifetime,
                AccessTokenType = source.AccessTokenType.ToString(),
                IncludeJwtId = source.IncludeJwtId,
                AllowAccessTokensToBeSentViaBrowser = source.AllowAccessTokensViaBrowser,
                AlwaysIncludeUserClaimsInIdToken = source.AlwaysIncludeUserClaimsInIdToken,
                AuthorizationCodeLifetimeInSeconds = source.AuthorizationCodeLifetime
            };

    /// <summary>
    /// Turns the refresh-token usage and expiration enums into booleans: only TokenUsage.ReUse
    /// makes RefreshTokenCanBeReused true, and only TokenExpiration.Sliding makes
    /// EnableSlidingTokenExpiry true. The sliding lifetime is copied even when sliding expiry is
    /// off.
    /// </summary>
    private ClientRefreshTokensMcpDto MapRefreshToken(DuendeClient source) =>
            new ClientRefreshTokensMcpDto()
            {
                AllowOfflineAccess = source.AllowOfflineAccess,
                UpdateAccessTokenClaimsOnRefresh = source.UpdateAccessTokenClaimsOnRefresh,
                AbsoluteRefreshTokenLifetime = source.AbsoluteRefreshTokenLifetime,
                RefreshTokenCanBeReused = source.RefreshTokenUsage == TokenUsage.ReUse,
                EnableSlidingTokenExpiry = source.RefreshTokenExpiration == TokenExpiration.Sliding,
                SlidingRefreshTokenLifetime = source.SlidingRefreshTokenLifetime
            };

    /// <summary>
    /// Copies the front-channel and back-channel logout URIs and their session-required flags
    /// unchanged.
    /// </summary>
    private ClientSingleSignOutMcpDto MapSingleSignOut(DuendeClient source) =>
            new ClientSingleSignOutMcpDto()
            {
                FrontChannelLogoutUri = source.FrontChannelLogoutUri,
                FrontChannelLogoutSessionRequired = source.FrontChannelLogoutSessionRequired,
                BackChannelLogoutUri = source.BackChannelLogoutUri,
                BackChannelLogoutSessionRequired = source.BackChannelLogoutSessionRequired
            };


    /// <summary>
    /// Reduces client claims to type and value pairs and copies the claim prefix and always-send
    /// flag as they are; a null claims collection gives null.
    /// </summary>
    private ClientClaimsMcpDto MapClaims(DuendeClient source) =>
            new ClientClaimsMcpDto()
            {
                AlwaysSendClaims = source.AlwaysSendClientClaims,
                PrefixClaims = source.ClientClaimsPrefix,
                Claims = source.Claims?.Select(c => new ClaimMcpDto()
                {
                    Type = c.Type,
                    Value = c.Value
                }).ToList()
            };


    /// <summary>
    /// IdentityProviderRestrictions becomes the IdentityProviders list, and null stays null;
    /// EnableLocalLogin is copied alongside.
    /// </summary>
    private ClientIdentityProvidersMcpDto MapIdentityProviders(DuendeClient source) =>
            new ClientIdentityProvidersMcpDto()
            {
                EnableLocalLogin = source.EnableLocalLogin,
                IdentityProviders = source.IdentityProviderRestrictions?.ToList()
            };

    /// <summary>
    /// DeviceCodeLifetime appears as DeviceFlowRequestLifetime and UserCodeType as
    /// UserCodeGeneratorType, both unchanged.
    /// </summary>
    private ClientDeviceFlowMcpDto MapDeviceFlow(DuendeClient source) =>
            new ClientDeviceFlowMcpDto()
            {
                DeviceFlowRequestLifetime = source.DeviceCodeLifetime,
                UserCodeGeneratorType = source.UserCodeType
            };

    /// <summary>
    /// The clock skew's TotalSeconds is cast to int, which drops any fraction: 90.7 seconds becomes
    /// 90, and five minutes becomes 300. The validation mode is written as its enum name.
    /// </summary>
    private ClientDpopMcpDto MapDpop(DuendeClient source) =>
            new ClientDpopMcpDto()
            {
                RequireDPoP = source.RequireDPoP,
                ClockSkew = (int)source.DPoPClockSkew.TotalSeconds,
                ValidationMode = source.DPoPValidationMode.ToString()
            };

    /// <summary>
    /// Used only by the Machine arm; it omits PairWiseSubjectSalt, which MapOthers includes.
    /// </summary>
    private BaseClientOthersMcpDto MapBaseOthers(DuendeClient source) =>
            new BaseClientOthersMcpDto()
            {
                SsoLifetime = source.UserSsoLifetime
            };

    /// <summary>
    /// Adds the pairwise subject salt to the SSO lifetime; every arm except Machine uses this form.
    /// </summary>
    private ClientOthersMcpDto MapOthers(DuendeClient source) =>
            new ClientOthersMcpDto()
            {
                SsoLifetime = source.UserSsoLifetime,
                PairWiseSubjectSalt = source.PairWiseSubjectSalt
            };

    /// <summary>
    /// Flattens a SAML service provider into endpoint, claim-mapping, request, response and
    /// advanced sections. Returns null when no provider was found or the SAML lookup was skipped.
    /// </summary>
    private SamlMcpDto? MapSaml(ISamlServiceProvider? samlSource)
    {
        if (samlSource is null)
            return null;

        // For each endpoint kind, the default location is that of the first endpoint with
        // IsDefault set, or null when none is flagged or the list is null; artifact-resolution
        // endpoints carry no binding. Claim-mapping keys become claim types and values become SAML
        // attribute names. An unset RequireAuthenticationRequestsSigned is written as "global",
        // otherwise as its ToString form. Unset artifact signing requirements become false.
        // Certificates are described by friendly name (empty when absent), thumbprint and validity
        // dates, and the single encryption certificate, if present, fills EncryptionCertificates.
        return new SamlMcpDto
               {
                   EndpointsSection = new SamlEndpointsMcpDto
                                      {
                                          DefaultAcsEndpoint = samlSource.AssertionConsumerServices?.FirstOrDefault(e => e.IsDefault)?.Location,
                                          AcsEndpoints = samlSource.AssertionConsumerServices?.Select(e => new SamlEndpointMcpDto
                                                                                                                      {
                                                                                                                          Binding = e.Binding,
                                                                                                                          LocationUrl = e.Location,
                                                                                                                          Index = e.Index
                                                                                                                      }).ToList(),

                                          DefaultSloEndpoint = samlSource.SingleLogoutServices?.FirstOrDefault(e => e.IsDefault)?.Location,
                                          SloEndpoints = samlSource.SingleLogoutServices?.Select(e => new SamlEndpointMcpDto
                                                                                                                    {
                                                                                                                        Binding = e.Binding,
                                                                                                                        LocationUrl = e.Location,
                                                                                                                        Index = e.Index
                                                                                                                    }).ToList(),

                                          DefaultArsEndpoint = samlSource.ArtifactResolutionServices?.FirstOrDefault(e => e.IsDefault)?.Location,
                                          ArsEndpoints = samlSource.ArtifactResolutionServices?.Select(e => new SamlArsEndpointMcpDto
                                                                                                                      {
                                                                                                                          LocationUrl = e.Location,
                                                                                                                          Index = e.Index
                                                                                                                      }).ToList()
                                      },
                   ClaimMappings = samlSource.ClaimsMapping?.Select(cm => new ClaimMappingMcpDto
                                                                          {
                                                                              ClaimType = cm.Key, 
                                                                              SamlAttributeName = cm.Value
                                                                          }).ToList(),
                   RequestSection = new SamlRequestMcpDto
                                    {
                                        RequireRequestDestination = samlSource.RequireSamlMessageDestination,
                                        RequireAuthenticationRequestSigned = samlSource.RequireAuthenticationRequestsSigned is not null ? samlSource.RequireAuthenticationRequestsSigned.ToString() : "global",
                                        RequireSignedArtifactResolveRequests = samlSource.RequireSignedArtifactResolveRequests ?? false,
                                        SigningCertificates = samlSource.SigningCertificates?.Select(c => new CertificateDescriptionDTO
                                                                                                          {
                                                                                                              Subject = c.FriendlyName ?? "",
                                                                                                              Thumbprint = c.Thumbprint,
                                                                                                              Expiration = c.NotAfter,
                                                                                                              ValidFrom = c.NotBefore
                                                                                                          }).ToList()
                                    },
                   ResponseSection = new SamlResponseMcpDto
                                     {
                                         SignAssertions = samlSource.SignAssertions,
                                         EncryptAssertions = samlSource.EncryptAssertions,
                                         RequireSignedArtifactResponses = samlSource.RequireSignedArtifactResponses ?? false,
                                         EncryptionCertificates = samlSource.EncryptionCertificate is not null 
                                                                      ? new CertificateDescriptionDTO
                                                                        {
                                                                            Subject = samlSource.EncryptionCertificate.FriendlyName ?? "",
                                                                            Thumbprint = samlSource.EncryptionCertificate.Thumbprint,
                                                                            Expiration = samlSource.EncryptionCertificate.NotAfter,
                                                                            ValidFrom = samlSource.EncryptionCertificate.NotBefore
                                                                        }
                                                                      : null
                                     },
                   AdvanceSection = new SamlAdvanceMcpDto
                                    {
                                        AllowIdPInitiatedSSO = samlSource.AllowIdpInitiatedSso,
                                        ArtifactDeliveryBindingType = samlSource.ArtifactDeliveryBindingType,
                                        NameIdentifierFormat = samlSource.NameIdentifierFormat
                                    }
               };
    }

    /// <summary>
    /// Converts a relying party into WS-Federation settings. Null in gives null out, which covers
    /// both a missing lookup result and a result without a relying party.
    /// </summary>
    private WsFedMcpDto? MapWsFed(RelyingParty? relyingPartySource)
    {
        if (relyingPartySource is null)
            return null;

        // Token type, signature and digest algorithms, and the name-ID format are copied as
        // stored. Each claim mapping's OriginalClaimType becomes ClaimType, and its NewClaimType
        // becomes SamlAttributeName.
        return new ()
               {
                   TokenType = relyingPartySource.TokenType,
                   SignatureAlgorithm = relyingPartySource.SignatureAlgorithm,
                   DigestAlgorithm = relyingPartySource.DigestAlgorithm,
                   SamlNameIdFormat = relyingPartySource.SamlNameIdentifierFormat,
                   ClaimMappings = relyingPartySource.ClaimMapping?.Select(cm => new ClaimMappingMcpDto
                                                                             {
                                                                                 ClaimType = cm.OriginalClaimType, 
                                                                                 SamlAttributeName = cm.NewClaimType
                                                                             }).ToList()
               };
    }
}
