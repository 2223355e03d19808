/*
 * Applies MCP update DTOs to a client one section per method: details, application URLs, secrets,
 * resources, CIBA, authentication request, consent, tokens, refresh tokens, single sign-out,
 * device flow, claims, identity providers, DPoP and others. Each method takes the client and its
 * section DTO and returns no value. Only UpdateResources is asynchronous.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update;

namespace GalviZa.Manager.BusinessLogic.MCP.Services;

public interface IClientMcpValidator
{
    void UpdateDetails(Entities.Services.Client client, UpdateDetailsMcpDto details);
    void UpdateApplicationUrls(Entities.Services.Client client, UpdateApplicationUrlsMcpDto applicationUrls, bool hasCustomGrant = false);
    /// <summary>
    /// hasCustomGrant has no default here, unlike every other method that takes it, and a warnings
    /// list is passed in as well.
    /// </summary>
    void UpdateSecrets(Entities.Services.Client client, BaseUpdateSecretsMcpDto secrets, bool hasCustomGrant, List<string> warnings);
    Task UpdateResources(Entities.Services.Client client, UpdateResourcesMcpDto resourcesSection, bool hasCustomGrant = false);
    /// <summary>
    /// The only method that takes a DuendeClient rather than Entities.Services.Client.
    /// </summary>
    void UpdateCiba(DuendeClient client, UpdateCibaMcpDto cibaSection);
    void UpdateAuthenticationRequest(Entities.Services.Client client, UpdateAuthenticationRequestMcpDto authenticationRequestSection);
    void UpdateConsent(Entities.Services.Client client, UpdateConsentMcpDto consentSection, bool hasCustomGrant = false);
    void UpdateTokens(Entities.Services.Client client, UpdateTokensMcpDto tokensSection);
    void UpdateRefreshTokens(Entities.Services.Client client, UpdateRefreshTokensMcpDto refreshTokensSection, bool hasCustomGrant = false);
    void UpdateSingleSignOut(Entities.Services.Client client, ClientSingleSignOutMcpDto singleSignOutSection, bool hasCustomGrant = false);
    void UpdateDeviceFlow(Entities.Services.Client client, UpdateDeviceFlowMcpDto deviceFlowSection, bool hasCustomGrant = false);
    void UpdateClaims(Entities.Services.Client client, UpdateClaimsMcpDto claimsSection);
    void UpdateIdentityProviders(Entities.Services.Client client, UpdateIdentityProvidersMcpDto identityProvidersSection, bool hasCustomGrant = false);
    void UpdateDpop(Entities.Services.Client client, UpdateDpopMcpDto dpopSection, bool hasCustomGrant = false);
    void UpdateOthers(Entities.Services.Client client, UpdateOthersMcpDto othersSection);
}
