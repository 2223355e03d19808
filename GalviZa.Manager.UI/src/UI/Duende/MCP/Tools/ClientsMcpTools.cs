/*
 * Exposes client management (creating, updating, listing, fetching and deleting OIDC, SAML and
 * WsFed clients) as tools for a Model Context Protocol server. Each public method is a thin
 * expression-bodied adapter: it takes the tool arguments, wraps a call to the matching
 * IClientsMcpToolInternal method in a lambda, and hands that lambda to the inherited
 * ExecuteMcpTool, whose Task<IActionResult> becomes the tool result. No state is shared beyond the
 * single injected _toolInternal instance, and no method depends on another having been called
 * first. The Description attributes on methods and parameters form the text a calling model reads
 * to choose a tool and fill its arguments.
 */
using GalviZa.Manager.BusinessLogic.MCP.Models;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update;
using GalviZa.Manager.UI.Duende.MCP.Tools.Internal;
using GalviZa.Manager.UI.MCP.Tools;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace GalviZa.Manager.UI.Duende.MCP.Tools;

/// <summary>
/// Marks the class so the ModelContextProtocol server can find the methods tagged with
/// McpServerTool as tools.
/// </summary>
[McpServerToolType]
public class ClientsMcpTools : BaseMcpTools
{
    /// <summary>
    /// The one collaborator that does the real work; every tool method below forwards to it. It is
    /// set only in the constructor, so all tool calls on an instance go through the same object.
    /// </summary>
    private IClientsMcpToolInternal _toolInternal;

    /// <summary>
    /// Receives the internal tool service by constructor injection. Nothing here checks it for
    /// null, so a missing registration would surface only when a tool lambda runs.
    /// </summary>
    public ClientsMcpTools(IClientsMcpToolInternal toolInternal)
    {
        // Stored for the deferred lambdas; each tool reads this field only when ExecuteMcpTool
        // invokes its lambda, not when the method is entered.
        _toolInternal = toolInternal;
    }

    /// <summary>
    /// Only clientId and clientName are required. requireConsent and usePkce default to true and
    /// the URL and scope lists to null when the caller leaves them out. The forwarded call passes
    /// null as its tenth argument, between logoutUrls and allowedScopes, for a value that this tool
    /// does not let the caller set.
    /// </summary>
    [McpServerTool(Title = "Create OIDC Server Side Client")]
    [Description("Creates a new OIDC Server Side Client. This is:\n- A server-side application running on your infrastructure.\n- These applications can be trusted to keep a secret and use refresh tokens.\n- Tokens will be sent to a back-end server and will not be visible to the user.")]
    public Task<IActionResult> CreateOidcServerSideClient(
        [Description("ClientId")]
        string clientId,
        [Description("Client Name")]
        string clientName,
        [Description("Description")]
        string? description = null,
        [Description("Display URL. Application URL that will be seen on consent screens.")]
        string? displayUrl = null,
        [Description("Logo URL. Application logo that will be seen on consent screens. These protocols rely upon TLS in production")]
        string? logoUrl = null,
        [Description("Require consent. Specifies if a consent screen is required.")]
        bool requireConsent = true,
        [Description("Use PKCE. Adds a layer of protection against authorization code interception attacks")]
        bool usePkce = true,
        [Description("Callback URLs. Tokens will be sent to this endpoint. Full path of redirect URL. These protocols rely upon TLS in production")]
        List<string>? callbackUrls = null,
        [Description("Logout URLs. Users can be returned to this URL after logging out. These protocols rely upon TLS in production")]
        List<string>? logoutUrls = null,
        [Description("Allowed Scopes")]
        List<string>? allowedScopes = null) => ExecuteMcpTool(() => _toolInternal.CreateOidcServerSideClient(clientId, clientName, description, displayUrl, logoUrl, requireConsent, usePkce, callbackUrls, logoutUrls, null, allowedScopes));

    /// <summary>
    /// Unlike the server-side and native tools, this one has no usePkce parameter, so the caller
    /// cannot choose PKCE here and whatever CreateOidcSpaClient decides applies. It also passes no
    /// extra null argument; the nine values go through in the order they are declared.
    /// </summary>
    [McpServerTool(Title = "Create OIDC SPA (Single Page Application) Client")]
    [Description("Creates a new OIDC SPA (Single Page Application) Client. This is:\n- A client-side application running in a browser.\n- These applications cannot be trusted to keep secrets or use refresh tokens.\n- Tokens will be sent through via the browser and will be visible to the user.")]
    public Task<IActionResult> CreateOidcSinglePageApplicationClient(
        [Description("ClientId")]
        string clientId,
        [Description("Client Name")]
        string clientName,
        [Description("Description")]
        string? description = null,
        [Description("Display URL. Application URL that will be seen on consent screens.")]
        string? displayUrl = null,
        [Description("Logo URL. Application logo that will be seen on consent screens. These protocols rely upon TLS in production")]
        string? logoUrl = null,
        [Description("Require consent. Specifies if a consent screen is required.")]
        bool requireConsent = true,
        [Description("Callback URLs. Tokens will be sent to this endpoint. Full path of redirect URL. These protocols rely upon TLS in production")]
        List<string>? callbackUrls = null,
        [Description("Logout URLs. Users can be returned to this URL after logging out. These protocols rely upon TLS in production")]
        List<string>? logoutUrls = null,
        [Description("Allowed Scopes")]
        List<string>? allowedScopes = null) => ExecuteMcpTool(() => _toolInternal.CreateOidcSpaClient(clientId, clientName, description, displayUrl, logoUrl, requireConsent, callbackUrls, logoutUrls, allowedScopes));

    /// <summary>
    /// Takes no logoutUrls. The forwarded call puts null in that slot, after callbackUrls and
    /// before allowedScopes, so the argument order matches the internal signature rather than this
    /// parameter list.
    /// </summary>
    [McpServerTool(Title = "Create OIDC Native Client")]
    [Description("Creates a new OIDC Native Client. This is:\n- A desktop or mobile application running on a user's device.\n- These applications cannot be trusted to keep a secret but can use refresh tokens.\n- Token visibility dependent on browser and redirect URI choice.")]
    public Task<IActionResult> CreateOidcNativeClient(
        [Description("ClientId")]
        string clientId,
        [Description("Client Name")]
        string clientName,
        [Description("Description")]
        string? description = null,
        [Description("Display URL. Application URL that will be seen on consent screens.")]
        string? displayUrl = null,
        [Description("Logo URL. Application logo that will be seen on consent screens. These protocols rely upon TLS in production")]
        string? logoUrl = null,
        [Description("Require consent. Specifies if a consent screen is required.")]
        bool requireConsent = true,
        [Description("Use PKCE. Adds a layer of protection against authorization code interception attacks")]
        bool usePkce = true,
        [Description("Callback URLs. Tokens will be sent to this endpoint. Full path of redirect URL. These protocols rely upon TLS in production")]
        List<string>? callbackUrls = null,
        [Description("Allowed Scopes")]
        List<string>? allowedScopes = null) => ExecuteMcpTool(() => _toolInternal.CreateOidcNativeClient(clientId, clientName, description, displayUrl, logoUrl, requireConsent, usePkce, callbackUrls, null, allowedScopes));

    /// <summary>
    /// Exposes the smallest set of inputs: no URLs, consent or PKCE settings. Null is passed for
    /// the fourth internal argument, between description and allowedScopes.
    /// </summary>
    [McpServerTool(Title = "Create OIDC Machine Client")]
    [Description("Creates a new OIDC Machine Client. This is:\n- A machine-to-machine method of communication.\n- No users are involved in the process.\n- Tokens will be sent via back-channel communication.")]
    public Task<IActionResult> CreateOidcMachineClient(
        [Description("ClientId")]
        string clientId,
        [Description("Client Name")]
        string clientName,
        [Description("Description")]
        string? description = null,
        [Description("Allowed Scopes")]
        List<string>? allowedScopes = null) => ExecuteMcpTool(() => _toolInternal.CreateOidcMachineClient(clientId, clientName, description, null, allowedScopes));

    /// <summary>
    /// pollingInterval and lifetime are both in seconds and are required ints, so they must come
    /// before the optional parameters. In the forwarded call they move to the end, after a null and
    /// allowedScopes; for example, pollingInterval 5 and lifetime 300 arrive as the last two
    /// arguments in that order. No range check is made here.
    /// </summary>
    [McpServerTool(Title = "Create OIDC CIBA (Client-Initiated Backchannel Authentication) Client")]
    [Description("Creates a new OIDC CIBA Client. This is:\n- Client-Initiated Backchannel Authentication.\n- Allows users to authenticate from a Consumer Device using a decoupled Authentication device without the need for redirects via a browser on the Consumer Device.\n- Tokens will be sent via back-channel communication.")]
    public Task<IActionResult> CreateOidcCibaClient(
        [Description("ClientId")]
        string clientId,
        [Description("Client Name")]
        string clientName,
        [Description("The number of seconds that the client must wait between two polling requests")]
        int pollingInterval,
        [Description("The lifetime of a CIBA Authentication Request in seconds")]
        int lifetime,
        [Description("Description")]
        string? description = null,
        [Description("Allowed Scopes")]
        List<string>? allowedScopes = null) => ExecuteMcpTool(() => _toolInternal.CreateOidcCibaClient(clientId, clientName, description, null, allowedScopes, pollingInterval, lifetime));

    /// <summary>
    /// Has the same inputs as the machine tool, but it forwards only four values and passes no null
    /// placeholder.
    /// </summary>
    [McpServerTool(Title = "Create OIDC Device Client")]
    [Description("Creates a new OIDC Device Client. This is:\n- A machine-to-machine method of communication.\n- No users are involved in the process.\n- Tokens will be sent via back-channel communication.")]
    public Task<IActionResult> CreateOidcDeviceClient(
        [Description("ClientId")]
        string clientId,
        [Description("Client Name")]
        string clientName,
        [Description("Description")]
        string? description = null,
        [Description("Allowed Scopes")]
        List<string>? allowedScopes = null) => ExecuteMcpTool(() => _toolInternal.CreateOidcDeviceClient(clientId, clientName, description, allowedScopes));

    /// <summary>
    /// id is the database key, not the OIDC ClientId. Every section is nullable and defaults to
    /// null, and all sections are forwarded unchanged in the order declared, so a section the
    /// caller omits arrives as null. Whether a null section means leave unchanged is up to
    /// UpdateOidcClient. Idempotent = true is only an annotation advertised to MCP clients.
    /// </summary>
    [McpServerTool(Title = "Update OIDC/OAuth Client", Idempotent = true)]
    [Description("Updates an existing OIDC/OAuth Client. You have to provide the 'id' to identify the Client. The rest of the values are optional so you only need to provide that want to update.")]
    public Task<IActionResult> UpdateOidcClient(
        [Description("This is the unique database identifier. It is NOT the OIDC/OAuth ClientId")] string id,
        UpdateDetailsMcpDto? detailsSection = null,
        UpdateApplicationUrlsMcpDto? applicationUrlsSection = null,
        BaseUpdateSecretsMcpDto? secretsSection = null,
        UpdateResourcesMcpDto? resourcesSection = null,
        UpdateCibaMcpDto? cibaSection = null,
        UpdateAuthenticationRequestMcpDto? authenticationRequestSection = null,
        UpdateConsentMcpDto? consentSection = null,
        UpdateTokensMcpDto? tokensSection = null,
        UpdateRefreshTokensMcpDto? refreshTokensSection = null,
        ClientSingleSignOutMcpDto? singleSignOutSection = null,
        UpdateDeviceFlowMcpDto? deviceFlowSection = null,
        UpdateClaimsMcpDto? claimsSection = null,
        UpdateIdentityProvidersMcpDto? identityProvidersSection = null,
        UpdateDpopMcpDto? dpopSection = null,
        UpdateOthersMcpDto? othersSection = null) => ExecuteMcpTool(() => _toolInternal.UpdateOidcClient(id, detailsSection, applicationUrlsSection, secretsSection, resourcesSection, cibaSection, authenticationRequestSection, consentSection, tokensSection, refreshTokensSection, singleSignOutSection, deviceFlowSection, claimsSection, identityProvidersSection, dpopSection, othersSection));

    /// <summary>
    /// Here description has no default and is non-nullable, unlike the OIDC and WsFed create tools,
    /// so callers must supply it. acsBindingType falls back to "POST" when omitted, while
    /// sloBindingType has no fallback and stays null unless given.
    /// </summary>
    [McpServerTool(Title = "Create SAML Service Provider Client")]
    [Description("Creates a new SAML Client")]
    public Task<IActionResult> CreateSamlClient(
        [Description("Entity Id")]
        string entityId,
        [Description("Client Name")]
        string clientName,
        [Description("Description")]
        string description,
        [Description("Assertion Consumer Service URL")]
        string acsUrl,
        [Description("Assertion Consumer Service Binding Type")]
        string acsBindingType = "POST",
        [Description("Single Logout Service URL")]
        string? sloUrl = null,
        [Description("Single Logout Service Binding Type")]
        string? sloBindingType = null,
        [Description("Artifact Resolution Service URL")]
        string? arsUrl = null,
        [Description("Allowed Scopes")]
        List<string>? allowedScopes = null) => ExecuteMcpTool(() => _toolInternal.CreateSamlClient(entityId, clientName, description, acsUrl, acsBindingType, sloUrl, sloBindingType, arsUrl, allowedScopes));

    /// <summary>
    /// realm takes the place that clientId holds in the OIDC tools as the first identifying
    /// argument. The optional callback URLs and scopes are forwarded as null when they are omitted.
    /// </summary>
    [McpServerTool(Title = "Create WsFed Relying Party Client")]
    [Description("Creates a new WsFed Client")]
    public Task<IActionResult> CreateWsFedClient(
        [Description("Realm. The unique identifier for this application")]
        string realm,
        [Description("Client Name")]
        string clientName,
        [Description("Description")]
        string? description = null,
        [Description("Callback URLs. Tokens will be sent to this endpoint. Full path of redirect URL. These protocols rely upon TLS in production")]
        List<string>? callbackUrls = null,
        [Description("Allowed Scopes")]
        List<string>? allowedScopes = null) => ExecuteMcpTool(() => _toolInternal.CreateWsFedClient(realm, clientName, description, callbackUrls, allowedScopes));

    /// <summary>
    /// Accepts only the sections that apply to SAML clients: details, SAML, resources, identity
    /// providers and others. It shares the update DTO types with the OIDC update, except for
    /// UpdateSamlMcpDto. As with the other updates, id is the database key and omitted sections
    /// arrive as null.
    /// </summary>
    [McpServerTool(Title = "Update SAML Client", Idempotent = true)]
    [Description("You only need to provide the id and the settings that want to be updated. Ignore the others.")]
    public Task<IActionResult> UpdateSamlClient(
        [Description("This is the unique database identifier. It is NOT the ClientId")] string id,
        UpdateDetailsMcpDto? detailsSection = null,
        UpdateSamlMcpDto? samlSection = null,
        UpdateResourcesMcpDto? resourcesSection = null,
        UpdateIdentityProvidersMcpDto? identityProvidersSection = null,
        UpdateOthersMcpDto? othersSection = null) => ExecuteMcpTool(() => _toolInternal.UpdateSamlClient(id, detailsSection, samlSection, resourcesSection, identityProvidersSection, othersSection));

    /// <summary>
    /// Adds the relying-party and application-URL sections to the common details, resources,
    /// identity-provider and other sections. It forwards all seven values positionally in the order
    /// they are declared.
    /// </summary>
    [McpServerTool(Title = "Update WsFed Client", Idempotent = true)]
    [Description("Only the provided settings will be updated")]
    public Task<IActionResult> UpdateWsFedClient(
        [Description("This is the unique database identifier. It is NOT the ClientId")] string id,
        UpdateDetailsMcpDto? detailsSection = null,
        UpdateRelyingPartyMcpDto? relyingPartySection = null,
        UpdateApplicationUrlsMcpDto? applicationUrlsSection = null,
        UpdateResourcesMcpDto? resourcesSection = null,
        UpdateIdentityProvidersMcpDto? identityProvidersSection = null,
        UpdateOthersMcpDto? othersSection = null) => ExecuteMcpTool(() => _toolInternal.UpdateWsFedClient(id, detailsSection, relyingPartySection, applicationUrlsSection, resourcesSection, identityProvidersSection, othersSection));

    /// <summary>
    /// The paging values are passed through unchecked; with no arguments the call is GetClients(1,
    /// 25, null). Any handling of zero, negative or oversized values and of the optional name
    /// filter belongs to the internal service.
    /// </summary>
    [McpServerTool(Title = "Get Clients", ReadOnly = true)]
    [Description("Get paged list of clients, optionally filtered by name")]
    public Task<IActionResult> GetClients(
        [Description("Page number (starting from 1)")]
        int page = 1,
        [Description("Number of items per page")]
        int pageSize = 25,
        [Description("Optional name filter to search clients by name")]
        string? name = null) => ExecuteMcpTool(() => _toolInternal.GetClients(page, pageSize, name));

    /// <summary>
    /// The id string is forwarded unchanged; working out whether it is a database key or a ClientId
    /// happens inside GetClientByIdOrClientId.
    /// </summary>
    [McpServerTool(Title = "Get Client By Id Or ClientId", ReadOnly = true)]
    [Description("Get client details by its unique database identifier or ClientId")]
    public Task<IActionResult> GetClientByIdOrClientId(
        [Description("This is the unique database identifier. It is NOT the ClientId")] string id) => ExecuteMcpTool(() => _toolInternal.GetClientByIdOrClientId(id));

    /// <summary>
    /// Destructive = true only flags the tool to MCP clients; nothing here asks for confirmation.
    /// The id is forwarded as given to DeleteClient.
    /// </summary>
    [McpServerTool(Title = "Delete Client", Destructive = true)]
    [Description("Deletes a client by its unique database identifier. This is NOT the ClientId")]
    public Task<IActionResult> DeleteClient(
        [Description("This is the unique database identifier. It is NOT the ClientId")] string id) => ExecuteMcpTool(() => _toolInternal.DeleteClient(id));

}
