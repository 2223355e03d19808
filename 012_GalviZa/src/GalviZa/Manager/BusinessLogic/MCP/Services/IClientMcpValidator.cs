using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update;

namespace GalviZa.Manager.BusinessLogic.MCP.Services;

/// <summary>
/// Applies each section of an assistant's update to the client, one section per method.
/// </summary>
public interface IClientMcpValidator
{
    void UpdateDetails(Entities.Client client, UpdateDetailsMcpDto details);
    /// <summary>
    /// Sections that take hasCustomGrant may treat clients using a custom grant differently.
    /// </summary>
    void UpdateApplicationUrls(Entities.Client client, UpdateApplicationUrlsMcpDto applicationUrls, bool hasCustomGrant = false);
    /// <summary>
    /// Warnings are added to the caller's list so the caller can report them.
    /// </summary>
    void UpdateSecrets(Entities.Client client, BaseUpdateSecretsMcpDto secrets, bool hasCustomGrant, List<string> warnings);
    /// <summary>
    /// Asynchronous, unlike the other section updates.
    /// </summary>
    Task UpdateResources(Entities.Client client, UpdateResourcesMcpDto resourcesSection, bool hasCustomGrant = false);
    /// <summary>
    /// Takes the client type DuendeClient, unlike the other methods here.
    /// </summary>
    void UpdateCiba(DuendeClient client, UpdateCibaMcpDto cibaSection);
    void UpdateAuthenticationRequest(Entities.Client client, UpdateAuthenticationRequestMcpDto authenticationRequestSection);
    void UpdateConsent(Entities.Client client, UpdateConsentMcpDto consentSection, bool hasCustomGrant = false);
    void UpdateTokens(Entities.Client client, UpdateTokensMcpDto tokensSection);
    void UpdateRefreshTokens(Entities.Client client, UpdateRefreshTokensMcpDto refreshTokensSection, bool hasCustomGrant = false);
    void UpdateSingleSignOut(Entities.Client client, ClientSingleSignOutMcpDto singleSignOutSection, bool hasCustomGrant = false);
    void UpdateDeviceFlow(Entities.Client client, UpdateDeviceFlowMcpDto deviceFlowSection, bool hasCustomGrant = false);
    void UpdateClaims(Entities.Client client, UpdateClaimsMcpDto claimsSection);
    void UpdateIdentityProviders(Entities.Client client, UpdateIdentityProvidersMcpDto identityProvidersSection, bool hasCustomGrant = false);
    void UpdateDpop(Entities.Client client, UpdateDpopMcpDto dpopSection, bool hasCustomGrant = false);
    void UpdateOthers(Entities.Client client, UpdateOthersMcpDto othersSection);
}
