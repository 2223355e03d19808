/*
 * Declares the contract for managing clients. Creation has a separate method per client kind, and
 * each takes only the settings that kind uses. Updates are split by protocol family, and there are
 * also paged listing, lookup and deletion. Every method is asynchronous and yields an
 * IActionResult, so callers get an MVC-style result rather than a typed model. Creation takes flat
 * arguments plus DTO lists for secrets, while updates take one optional DTO per configuration
 * section.
 */
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;

namespace GalviZa.Manager.UI.Duende.MCP.Tools.Internal;

public interface IClientsMcpToolInternal
{
    /// <summary>
    /// Browser-based OIDC client: it takes callback and logout URL lists but neither secrets nor a
    /// PKCE switch, so the caller sets neither of these for this kind.
    /// </summary>
    Task<IActionResult> CreateOidcSpaClient(string clientId,
                                            string clientName,
                                            string description,
                                            string displayUrl,
                                            string logoUrl,
                                            bool requireConsent,
                                            List<string> callbackUrls,
                                            List<string> logoutUrls,
                                            List<string> allowedScopes);

    /// <summary>
    /// Server-side OIDC client: the only creation method taking both logout URLs and a secret list,
    /// and it leaves usePkce to the caller. Secrets come as SecretMcpDto items, the same shape the
    /// native, machine and CIBA variants use.
    /// </summary>
    Task<IActionResult> CreateOidcServerSideClient(string clientId,
                                                   string clientName,
                                                   string description,
                                                   string displayUrl,
                                                   string logoUrl,
                                                   bool requireConsent,
                                                   bool usePkce,
                                                   List<string> callbackUrls,
                                                   List<string> logoutUrls,
                                                   List<GalviZa.Manager.BusinessLogic.MCP.Dtos.SecretMcpDto> clientSecrets,
                                                   List<string> allowedScopes);

    /// <summary>
    /// Native OIDC client: like the server-side variant it takes usePkce and secrets, but it has no
    /// logout URL list, so only callbacks are given at creation.
    /// </summary>
    Task<IActionResult> CreateOidcNativeClient(string clientId,
                                               string clientName,
                                               string description,
                                               string displayUrl,
                                               string logoUrl,
                                               bool requireConsent,
                                               bool usePkce,
                                               List<string> callbackUrls,
                                               List<GalviZa.Manager.BusinessLogic.MCP.Dtos.SecretMcpDto> clientSecrets,
                                               List<string> allowedScopes);

    /// <summary>
    /// Machine client takes no display, logo, consent or URL arguments; only identity, secrets and
    /// scopes.
    /// </summary>
    Task<IActionResult> CreateOidcMachineClient(string clientId,
                                                string clientName,
                                                string description,
                                                List<GalviZa.Manager.BusinessLogic.MCP.Dtos.SecretMcpDto> clientSecrets,
                                                List<string> allowedScopes);


    /// <summary>
    /// CIBA client shares the machine client's arguments and adds two plain integers,
    /// pollingInterval and lifetime. Their units and ranges are not fixed here, so the signature
    /// accepts zero or negative values and any check is left to the implementation.
    /// </summary>
    Task<IActionResult> CreateOidcCibaClient(string clientId,
                                             string clientName,
                                             string description,
                                             List<GalviZa.Manager.BusinessLogic.MCP.Dtos.SecretMcpDto> clientSecrets,
                                             List<string> allowedScopes,
                                             int pollingInterval,
                                             int lifetime);

    /// <summary>
    /// Device client is the narrowest creation method, with no secrets and no URLs, only identity
    /// and scopes.
    /// </summary>
    Task<IActionResult> CreateOidcDeviceClient(string clientId,
                                               string clientName,
                                               string description,
                                               List<string> allowedScopes);

    /// <summary>
    /// Same parameter list as the SPA variant, so the two differ only in what the implementation
    /// does with them.
    /// </summary>
    Task<IActionResult> CreateOidcLegacyClient(string clientId,
                                               string clientName,
                                               string description,
                                               string displayUrl,
                                               string logoUrl,
                                               bool requireConsent,
                                               List<string> callbackUrls,
                                               List<string> logoutUrls,
                                               List<string> allowedScopes);

    /// <summary>
    /// SAML client is keyed by entityId instead of a clientId. The assertion consumer and single
    /// logout endpoints each pair with a binding type passed as free text, while arsEndpoint has no
    /// binding argument.
    /// </summary>
    Task<IActionResult> CreateSamlClient(string entityId,
                                  string clientName,
                                  string description,
                                  string acsEndpoint,
                                  string acsBindingType,
                                  string sloEndpoint,
                                  string sloBindingType,
                                  string arsEndpoint,
                                  List<string> allowedScopes);

    /// <summary>
    /// WS-Federation client is keyed by realm and takes callback URLs but no logout URLs or
    /// secrets.
    /// </summary>
    Task<IActionResult> CreateWsFedClient(string realm,
                                          string clientName,
                                          string description,
                                          List<string> callbackUrls,
                                          List<string> allowedScopes);

    /// <summary>
    /// Fifteen optional section DTOs, each defaulting to null, so a caller can name just the
    /// sections it supplies. secretsSection is typed as the base DTO so a derived secrets DTO can
    /// be passed, and singleSignOutSection reuses a client model rather than an Update DTO.
    /// </summary>
    Task<IActionResult> UpdateOidcClient(string id,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateDetailsMcpDto? detailsSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateApplicationUrlsMcpDto? applicationUrlsSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.BaseUpdateSecretsMcpDto? secretsSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateResourcesMcpDto? resourcesSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateCibaMcpDto? cibaSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateAuthenticationRequestMcpDto? authenticationRequestSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateConsentMcpDto? consentSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateTokensMcpDto? tokensSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateRefreshTokensMcpDto? refreshTokensSection = null,
                                         BusinessLogic.MCP.Models.Client.ClientSingleSignOutMcpDto? singleSignOutSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateDeviceFlowMcpDto? deviceFlowSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateClaimsMcpDto? claimsSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateIdentityProvidersMcpDto? identityProvidersSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateDpopMcpDto? dpopSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateOthersMcpDto? othersSection = null);

    /// <summary>
    /// SAML update accepts only details, SAML, resources, identity-provider and other sections;
    /// token, consent and secret sections have no parameter here.
    /// </summary>
    Task<IActionResult> UpdateSamlClient(string id,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateDetailsMcpDto? detailsSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateSamlMcpDto? samlSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateResourcesMcpDto? resourcesSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateIdentityProvidersMcpDto? identityProvidersSection = null,
                                         BusinessLogic.MCP.Models.Client.Update.UpdateOthersMcpDto? othersSection = null);

    /// <summary>
    /// Swaps the SAML section for a relying-party section and adds application URLs, otherwise
    /// mirroring the SAML update.
    /// </summary>
    Task<IActionResult> UpdateWsFedClient(string id,
                                          BusinessLogic.MCP.Models.Client.Update.UpdateDetailsMcpDto? detailsSection = null,
                                          BusinessLogic.MCP.Models.Client.Update.UpdateRelyingPartyMcpDto? relyingPartySection = null,
                                          BusinessLogic.MCP.Models.Client.Update.UpdateApplicationUrlsMcpDto? applicationUrlsSection = null,
                                          BusinessLogic.MCP.Models.Client.Update.UpdateResourcesMcpDto? resourcesSection = null,
                                          BusinessLogic.MCP.Models.Client.Update.UpdateIdentityProvidersMcpDto? identityProvidersSection = null,
                                          BusinessLogic.MCP.Models.Client.Update.UpdateOthersMcpDto? othersSection = null);

    /// <summary>
    /// Paging here has no defaults, unlike GetClientsByScope, and page and pageSize accept any int;
    /// name is nullable so it can be passed as null.
    /// </summary>
    Task<IActionResult> GetClients(int page,
                                   int pageSize,
                                   string? name);

    /// <summary>
    /// One string serves both lookups in the name, so telling an id from a clientId is up to the
    /// implementation.
    /// </summary>
    Task<IActionResult> GetClientByIdOrClientId(string id);

    Task<IActionResult> DeleteClient(string id);
}
