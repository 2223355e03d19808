/*
 * Turns tool calls into client create, read, update and delete operations and returns each outcome
 * as an action result. The public OIDC create methods each choose a client type and pass their
 * arguments to CreateOidcClient, and the three update methods pass their own sections, with nulls
 * for the rest, to UpdateClient. Create, update and single-client reads build a per-call warnings
 * list that helpers and the mapper add to. These paths return the stored client as a DTO wrapped
 * together with that list. Problems that only deserve a warning, such as a non-HTTPS URL or an
 * added openid scope, go on the list, while unknown scopes and bad SAML endpoints throw
 * McpException. Deletion is handed to the internal controller.
 */
using GalviZa.Manager.Auditing;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.BusinessLogic.MCP.Mappers;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update;
using GalviZa.Manager.BusinessLogic.MCP.Services;
using GalviZa.Manager.BusinessLogic.Mappers;
using GalviZa.Manager.BusinessLogic.Models;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Manager.Controllers;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using CYDETRA.Audit;
using IAuthorizationResult = GalviZa.Manager.Authorization.IAuthorizationResult;
using ModelContextProtocol;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using QuotaReachedResult = GalviZa.Manager.Api.Controllers.QuotaReachedResult;

namespace GalviZa.Manager.UI.Duende.MCP.Tools.Internal;

/// <summary>
/// Tool backend for managing clients. It inherits ControllerBase to build its responses with
/// BadRequest, Unauthorized, CreatedAtAction and Ok. Each operation checks permission before it
/// validates input or touches the store, and records audit entries for successes and most failures.
/// </summary>
// Reached through its interface only, not routed (the MCP tools call it).
[NonController]
public class ClientsMcpToolInternal : ControllerBase, IClientsMcpToolInternal
{
    /// <summary>
    /// Yields the client service: Create(clientType) is used when creating a client, and the
    /// argument-less Create() is used for listing, reading and updating.
    /// </summary>
    private readonly IClientServiceFactory serviceFactory;
    /// <summary>
    /// Audit recorder; it also supplies the acting user's display name that goes into each success
    /// message.
    /// </summary>
    private readonly IRecordAuditEventsService audit;
    /// <summary>
    /// Builds the change text for audit success entries, from the new wizard model on create and
    /// from a before and after DTO pair on update.
    /// </summary>
    private readonly IAuditDescriptionService auditDescription;
    /// <summary>
    /// Decides CanCreate, CanView and CanUpdate for a client; its FailureAdvice becomes the
    /// Unauthorized body.
    /// </summary>
    private readonly IAuthorizationHandler authorizationHandler;
    /// <summary>
    /// Applies each update section to the client being updated; McpException thrown from these
    /// calls is caught in UpdateClient and becomes a BadRequest.
    /// </summary>
    private readonly IClientMcpValidator clientValidator;
    /// <summary>
    /// Normalises SAML binding type strings on create and applies the SAML section on update.
    /// </summary>
    private readonly ISamlMcpValidator samlValidator;
    /// <summary>
    /// Applies the relying-party section during updates; UpdateClient calls it for every protocol.
    /// </summary>
    private readonly IWsFedMcpValidator wsFedValidator;
    /// <summary>
    /// Maps a stored client to the returned DTO and is handed the call's warnings list.
    /// </summary>
    private readonly IDuendeClientMcpMapper clientMapper;
    /// <summary>
    /// Used only by EnsureScopesExist, as the second place a scope name is looked up.
    /// </summary>
    private readonly IIdentityResourceService identityResourceService;
    /// <summary>
    /// Used only by EnsureScopesExist, as the first place a scope name is looked up.
    /// </summary>
    private readonly IApiResourceService apiResourceService;
    /// <summary>
    /// Consulted only by CreateSamlClient, which refuses to create anything unless the database
    /// reports that it is SAML capable.
    /// </summary>
    private readonly IDatabaseValidator databaseValidator;
    /// <summary>
    /// Supplies UIUrl, the base of the secrets-page link that CreateOidcClient adds as a warning.
    /// </summary>
    private readonly IAdminUIConfiguration adminuiConfig;
    /// <summary>
    /// Used only by DeleteClient, which passes the whole delete operation to it.
    /// </summary>
    private readonly IClientsInternalController clientsInternalController;

    public ClientsMcpToolInternal(
        IClientServiceFactory serviceFactory,
        IRecordAuditEventsService audit,
        IAuditDescriptionService auditDescription,
        IAuthorizationHandler authorizationHandler,
        IClientMcpValidator clientValidator,
        ISamlMcpValidator samlMcpValidator,
        IWsFedMcpValidator wsFedMcpValidator,
        IDuendeClientMcpMapper duendeClientMcpMapper,
        IIdentityResourceService identityResourceService,
        IApiResourceService apiResourceService,
        IDatabaseValidator databaseValidator,
        IAdminUIConfiguration adminuiConfig,
        IClientsInternalController clientsInternalController)
    {
        samlValidator = samlMcpValidator;
        wsFedValidator = wsFedMcpValidator;
        clientMapper = duendeClientMcpMapper;
        this.identityResourceService = identityResourceService;
        this.apiResourceService = apiResourceService;
        this.databaseValidator = databaseValidator;
        this.adminuiConfig = adminuiConfig;
        // Passing null for any of these six dependencies throws ArgumentNullException as soon as
        // the object is built, rather than on the first tool call.
        this.serviceFactory = serviceFactory ?? throw new ArgumentNullException(nameof(serviceFactory));
        this.audit = audit ?? throw new ArgumentNullException(nameof(audit));
        this.auditDescription = auditDescription ?? throw new ArgumentNullException(nameof(auditDescription));
        this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
        this.clientValidator = clientValidator ?? throw new ArgumentNullException(nameof(clientValidator));
        this.clientsInternalController = clientsInternalController ?? throw new ArgumentNullException(nameof(clientsInternalController));
    }

    public async Task<IActionResult> CreateOidcServerSideClient(
        string clientId,
        string clientName,
        string description,
        string displayUrl,
        string logoUrl,
        bool requireConsent,
        bool usePkce,
        List<string> callbackUrls,
        List<string> logoutUrls,
        List<SecretMcpDto> clientSecrets,
        List<string> allowedScopes)
    {
        // usePkce only picks between the two server-side types; every other argument passes
        // through unchanged.
        var clientType = usePkce ? GenericClientType.ServerSidePKCE : GenericClientType.ServerSide;
        return await CreateOidcClient(clientType, clientId, clientName, description, displayUrl, logoUrl,
            requireConsent, callbackUrls, logoutUrls, clientSecrets, allowedScopes);
    }

    public async Task<IActionResult> CreateOidcSpaClient(
        string clientId,
        string clientName,
        string description,
        string displayUrl,
        string logoUrl,
        bool requireConsent,
        List<string> callbackUrls,
        List<string> logoutUrls,
        List<string> allowedScopes)
    {
        // Passes null secrets and takes no usePkce flag, and CreateOidcClient adds no secrets-page
        // warning for BrowserBased clients.
        var clientType = GenericClientType.BrowserBased;
        return await CreateOidcClient(clientType, clientId, clientName, description, displayUrl, logoUrl,
            requireConsent, callbackUrls, logoutUrls, null, allowedScopes);
    }

    public async Task<IActionResult> CreateOidcNativeClient(
        string clientId,
        string clientName,
        string description,
        string displayUrl,
        string logoUrl,
        bool requireConsent,
        bool usePkce,
        List<string> callbackUrls,
        List<SecretMcpDto> clientSecrets,
        List<string> allowedScopes)
    {
        // Native clients get no logout URLs: the null passed here becomes an empty
        // PostLogoutRedirectUris list in CreateOidcClient.
        var clientType = usePkce ? GenericClientType.NativePKCE : GenericClientType.Native;
        return await CreateOidcClient(clientType, clientId, clientName, description, displayUrl, logoUrl,
            requireConsent, callbackUrls, null, clientSecrets, allowedScopes);
    }

    public async Task<IActionResult> CreateOidcMachineClient(
        string clientId,
        string clientName,
        string description,
        List<SecretMcpDto> clientSecrets,
        List<string> allowedScopes)
    {
        // Machine is not one of the URL-taking types, so no callback URL is required, consent is
        // off and no display or logo URL is stored.
        var clientType = GenericClientType.Machine;
        return await CreateOidcClient(clientType, clientId, clientName, description, null, null,
            false, null, null, clientSecrets, allowedScopes);
    }

    public async Task<IActionResult> CreateOidcCibaClient(
        string clientId,
        string clientName,
        string description,
        List<SecretMcpDto> clientSecrets,
        List<string> allowedScopes,
        int pollingInterval,
        int lifetime)
    {
        // pollingInterval and lifetime are non-nullable ints here, so CreateOidcClient's fallbacks
        // of 5 and 300 never apply on this path; a caller that passes 0 stores 0.
        var clientType = GenericClientType.CIBAMachine;
        return await CreateOidcClient(clientType, clientId, clientName, description, null, null,
            false, null, null, clientSecrets, allowedScopes, pollingInterval, lifetime);
    }

    public async Task<IActionResult> CreateOidcDeviceClient(
        string clientId,
        string clientName,
        string description,
        List<string> allowedScopes)
    {
        // Device clients get no secrets and no URLs, and CreateOidcClient skips the secrets-page
        // warning for them.
        var clientType = GenericClientType.Device;
        return await CreateOidcClient(clientType, clientId, clientName, description, null, null,
            false, null, null, null, allowedScopes);
    }

    public async Task<IActionResult> CreateOidcLegacyClient(
        string clientId,
        string clientName,
        string description,
        string displayUrl,
        string logoUrl,
        bool requireConsent,
        List<string> callbackUrls,
        List<string> logoutUrls,
        List<string> allowedScopes)
    {
        // LegacyClientSide takes URLs like the SPA type but, unlike BrowserBased, still gets the
        // secrets-page link among its warnings after creation.
        var clientType = GenericClientType.LegacyClientSide;
        return await CreateOidcClient(clientType, clientId, clientName, description, displayUrl, logoUrl,
            requireConsent, callbackUrls, logoutUrls, null, allowedScopes);
    }

    public async Task<IActionResult> CreateSamlClient(
        string entityId,
        string clientName,
        string description,
        string acsEndpoint,
        string acsBindingType,
        string sloEndpoint,
        string sloBindingType,
        string arsEndpoint,
        List<string> allowedScopes)
    {
        var clientType = GenericClientType.Saml;
        // Permission is checked against a probe client that carries only the type, because no real
        // client exists yet.
        var auth = await authorizationHandler.CanCreate(new DuendeClient { ClientType = clientType });
        if (!auth.IsAuthorized)
        {
            // The id is empty because nothing has been created; the client name is the only
            // identifying value at this point.
            audit.RecordUnauthorizedFailure("ActionCreateClient", AuditableResourceType.Client, "", clientName);
            return Unauthorized(auth.FailureAdvice);
        }

        // The database check runs after the permission check, so a caller without rights sees
        // Unauthorized even on a database that cannot hold SAML clients.
        if (!databaseValidator.IsSamlCapable())
        {
            audit.RecordFailure("ActionCreateClient", AuditableResourceType.Client, "", clientName);
            return BadRequest("SAML functionality is not enabled in the current database configuration.");
        }

        // An entity id that is blank or contains a space character is refused; this and the
        // client-name check return without an audit entry.
        if (string.IsNullOrWhiteSpace(entityId) || entityId.Contains(' '))
        {
            return BadRequest("Entity Id cannot be null or contain whitespaces");
        }

        if (string.IsNullOrWhiteSpace(clientName))
        {
            return BadRequest("Client Name cannot be null or empty.");
        }

        // An unknown scope throws McpException out of this method, which does not catch it, before
        // any endpoint is checked or anything is stored.
        await EnsureScopesExist(allowedScopes);
        var warnings = new List<string>();

        // Enforce HTTP/HTTPS on endpoints
        EnforceUrlIsHttp(acsEndpoint, warnings, "ACS endpoint");
        // Only ACS is mandatory: EnforceUrlIsHttp throws for a blank ACS endpoint, while SLO and
        // ARS are checked only when they are given.
        if (!string.IsNullOrWhiteSpace(sloEndpoint))
        {
            EnforceUrlIsHttp(sloEndpoint, warnings, "SLO endpoint");
        }
        if (!string.IsNullOrWhiteSpace(arsEndpoint))
        {
            EnforceUrlIsHttp(arsEndpoint, warnings, "ARS endpoint");
        }

        // The service is chosen by client type, so the same factory call serves OIDC, SAML and
        // WS-Fed creation.
        var service = serviceFactory.Create(clientType);

        // The entity id becomes the ClientId and is trimmed along with the name, and openid is
        // added to the scopes if it is missing. When an ARS endpoint is given, its binding is
        // fixed to the SOAP binding URN rather than taken from the caller.
        var samlClient = new NewSamlWizardClient
        {
            ClientType = clientType,
            ClientId = entityId.Trim(),
            ClientName = clientName.Trim(),
            Description = description,
            AllowedScopes = EnsureOpenIdScopeIncluded(allowedScopes, warnings),

            // ACS endpoint
            ACSBindingType = samlValidator.ValidateBindingType(acsBindingType),
            ACSEndpoint = acsEndpoint.Trim(),
            ACSEndpointIndex = 0, // Always use index 0 (first endpoint)

            // SLO endpoint
            SLOBindingType = sloBindingType != null ? samlValidator.ValidateBindingType(sloBindingType) : null,
            SLOEndpoint = !string.IsNullOrWhiteSpace(sloEndpoint) ? sloEndpoint.Trim() : null,
            SLOEndpointIndex = 0, // Always use index 0 (first endpoint)

            // ARS endpoint
            ARSBindingType = !string.IsNullOrWhiteSpace(arsEndpoint) ? "urn:oasis:names:tc:SAML:2.0:bindings:SOAP" : null,
            ARSEndpoint = !string.IsNullOrWhiteSpace(arsEndpoint) ? arsEndpoint.Trim() : null,
            ARSEndpointIndex = 0 // Always use index 0 (first endpoint)
        };

        // WizardCreate reports failure through result.Errors instead of throwing, so both failure
        // branches below read those errors.
        var result = await service.WizardCreate(samlClient);

        if (!result.Succeeded)
        {
            // A quota error takes priority over any other error and returns QuotaReachedResult
            // with that error's description; this audit entry carries no id or name.
            if (result.Errors.Any(x => x.Code == "QuotaReached"))
            {
                audit.RecordFailure("ActionCreateClient", AuditableResourceType.Client);
                var error = result.Errors.FirstOrDefault(x => x.Code == "QuotaReached")?.Description;
                return new QuotaReachedResult(error);
            }

            audit.RecordFailure("ActionCreateClient", AuditableResourceType.Client, "", samlClient.ClientName);
            // Only the first error's description is returned; an empty error list gives a
            // BadRequest with a null body.
            return BadRequest(result.Errors.FirstOrDefault()?.Description);
        }

        // The client is reloaded by its trimmed entity id to get the generated Id, which the audit
        // entry and the Location route both need.
        var createdClient = await service.GetByClientId(samlClient.ClientId);
        var mcpDto = await clientMapper.MapToMcpDto((DuendeClient)createdClient, warnings);

        // The change description is built from the wizard model that was submitted, not from the
        // reloaded client.
        audit.RecordSuccess("ActionCreateClient", AuditableResourceType.Client, createdClient.Id,
            samlClient.ClientName,
            new FormattedString("SuccessCreateClient", audit.GetResourceActor().DisplayName,
                createdClient.ClientName,
                auditDescription.BuildCreateDescription(samlClient)));

        // The Location points at the GetById action of the Clients controller, and the body
        // carries the DTO together with every warning gathered above.
        return CreatedAtAction("GetById", "Clients", new { id = createdClient.Id },
            new McpResponseDto(mcpDto, warnings));
    }

    public async Task<IActionResult> CreateWsFedClient(
        string realm,
        string clientName,
        string description,
        List<string> callbackUrls,
        List<string> allowedScopes)
    {
        var clientType = GenericClientType.WsFed;
        // Same permission-first order as SAML creation, with a probe client typed WsFed.
        var auth = await authorizationHandler.CanCreate(new DuendeClient { ClientType = clientType });
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionCreateClient", AuditableResourceType.Client, "", clientName);
            return Unauthorized(auth.FailureAdvice);
        }

        // Only a blank realm is refused; unlike a SAML entity id, a realm may contain spaces.
        if (string.IsNullOrWhiteSpace(realm))
        {
            return BadRequest("Realm cannot be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(clientName))
        {
            return BadRequest("Client Name cannot be null or empty.");
        }

        // Scopes are checked before callbacks, so an unknown scope throws even when no callback
        // URL is given.
        await EnsureScopesExist(allowedScopes);
        var warnings = new List<string>();

        // At least one callback is required; non-HTTPS callbacks are then only warned about, not
        // refused.
        if (callbackUrls == null || callbackUrls.Count == 0)
        {
            return BadRequest("At least one callback URL must be provided.");
        }

        //enforce https
        ValidateUrlsAreHttps(callbackUrls, warnings, "callback URL");

        // The realm becomes the ClientId. The callback URLs are stored as given, without the
        // trimming that OIDC creation applies.
        var service = serviceFactory.Create(clientType);

        // Use NewWsFedWizardClient to handle WsFed-specific fields
        var wsFedClient = new NewWsFedWizardClient
        {
            ClientType = clientType,
            ClientId = realm.Trim(),
            ClientName = clientName.Trim(),
            Description = description,
            RedirectUris = callbackUrls,
            AllowedScopes = EnsureOpenIdScopeIncluded(allowedScopes, warnings)
        };

        // The create, quota, reload and audit steps mirror CreateSamlClient, using the WS-Fed
        // wizard model.
        var result = await service.WizardCreate(wsFedClient);

        if (!result.Succeeded)
        {
            if (result.Errors.Any(x => x.Code == "QuotaReached"))
            {
                audit.RecordFailure("ActionCreateClient", AuditableResourceType.Client);
                var error = result.Errors.FirstOrDefault(x => x.Code == "QuotaReached")?.Description;
                return new QuotaReachedResult(error);
            }

            audit.RecordFailure("ActionCreateClient", AuditableResourceType.Client, "", wsFedClient.ClientName);
            return BadRequest(result.Errors.FirstOrDefault()?.Description);
        }

        var createdClient = await service.GetByClientId(wsFedClient.ClientId);
        var mcpDto = await clientMapper.MapToMcpDto((DuendeClient)createdClient, warnings);

        audit.RecordSuccess("ActionCreateClient", AuditableResourceType.Client, createdClient.Id,
            wsFedClient.ClientName,
            new FormattedString("SuccessCreateClient", audit.GetResourceActor().DisplayName,
                createdClient.ClientName,
                auditDescription.BuildCreateDescription(wsFedClient)));

        return CreatedAtAction("GetById", "Clients", new { id = createdClient.Id },
            new McpResponseDto(mcpDto, warnings));
    }

    public async Task<IActionResult> UpdateOidcClient(
        string id,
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
        UpdateOthersMcpDto? othersSection = null)
    {
        // Every section is optional here; UpdateClient refuses the call only when all of them are
        // null.
        var ssoProtocol = SsoProtocol.OIDC;
        return await UpdateClient(ssoProtocol, id, detailsSection, applicationUrlsSection, secretsSection, resourcesSection,
            cibaSection, authenticationRequestSection, consentSection, tokensSection, refreshTokensSection,
            singleSignOutSection, deviceFlowSection, claimsSection, identityProvidersSection, dpopSection, othersSection);
    }

    public async Task<IActionResult> UpdateSamlClient(
        string id,
        UpdateDetailsMcpDto? detailsSection = null,
        UpdateSamlMcpDto? samlSection = null,
        UpdateResourcesMcpDto? resourcesSection = null,
        UpdateIdentityProvidersMcpDto? identityProvidersSection = null,
        UpdateOthersMcpDto? othersSection = null)
    {
        var ssoProtocol = SsoProtocol.SAML;
        // The SAML section goes in the eighteenth slot of UpdateClient's positional list, and the
        // OIDC-only sections are passed as null.
        return await UpdateClient(ssoProtocol, id, detailsSection,
            null, null, resourcesSection, null, null, null,
            null, null, null, null, null, identityProvidersSection, null, othersSection, samlSection);
    }

    public async Task<IActionResult> UpdateWsFedClient(
        string id,
        UpdateDetailsMcpDto? detailsSection = null,
        UpdateRelyingPartyMcpDto? relyingPartySection = null,
        UpdateApplicationUrlsMcpDto? applicationUrlsSection = null,
        UpdateResourcesMcpDto? resourcesSection = null,
        UpdateIdentityProvidersMcpDto? identityProvidersSection = null,
        UpdateOthersMcpDto? othersSection = null)
    {
        var ssoProtocol = SsoProtocol.WS_FED;
        // The relying-party section is the last positional argument, after a null for the SAML
        // slot.
        return await UpdateClient(ssoProtocol, id, detailsSection, applicationUrlsSection, null, resourcesSection,
            null, null, null, null, null, null, null, null, identityProvidersSection, null, othersSection, null, relyingPartySection);
    }

    public async Task<IActionResult> GetClients(int page, int pageSize, string? name)
    {
        var service = serviceFactory.Create();
        // Viewing is authorised against an empty client, so this is a type-level check rather than
        // a check on the clients returned.
        var auth = await authorizationHandler.CanView(new DuendeClient());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionGetClient", AuditableResourceType.Client, "", "");
            return Unauthorized(auth.FailureAdvice);
        }

        // The name filter is passed as given; a null name lists all clients.
        var results = await service.Get(new Pagination(page, pageSize), name);

        // A null name is audited under the All identifier, while any other value, including an
        // empty string, is audited under that name.
        if (name == null)
        {
            audit.RecordSuccess("ActionGetClient", AuditableResourceType.Client,
                AuditResourceIdentifier.All,
                AuditResourceIdentifier.All,
                new FormattedString("SuccessGetClients", audit.GetResourceActor().DisplayName));
        }
        else
        {
            audit.RecordSuccess("ActionGetClient", AuditableResourceType.Client,
                name,
                AuditResourceIdentifier.All,
                new FormattedString("SuccessGetClientByName", audit.GetResourceActor().DisplayName, name));
        }

        // The paging metadata is copied from the service result; Results is replaced by the mapped
        // list below.
        var result = new PagedResult<BaseClientMcpDto>
        {
            CurrentPage = results.CurrentPage,
            IsSorted = results.IsSorted,
            PageCount = results.PageCount,
            PageSize = results.PageSize,
            TotalCount = results.TotalCount,
            Results = new List<BaseClientMcpDto>()
        };
        // One warnings list is shared by every client on the page, so the response carries the
        // warnings of all mapped clients together.
        var warnings = new List<string>();
        var clients = new List<BaseClientMcpDto>();
        // Clients are mapped one at a time in service order, each awaited before the next, so the
        // page order is kept.
        foreach (var client in results.Results.ToList())
        {
            var clientMcpDto = await clientMapper.MapToMcpDto((DuendeClient)client, warnings);
            clients.Add(clientMcpDto);
        }
        result.Results = clients;
        
        return Ok(new McpResponseDto(result, warnings));
    }

    public async Task<IActionResult> GetClientByIdOrClientId(string id)
    {
        // A blank id is refused and audited before any lookup or permission check.
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure("ActionGetClientById", AuditableResourceType.Client);
            return BadRequest("id cannot be null");
        }

        var service = serviceFactory.Create();
        var foundClient = await service.GetByIdOrClientId(id);
        // When the lookup finds nothing, permission is checked against an empty client, so a
        // caller without rights gets Unauthorized whether or not the client exists.
        var auth = await authorizationHandler.CanView(foundClient ?? new DuendeClient());
        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionGetClientById", AuditableResourceType.Client, "", "");
            return Unauthorized(auth.FailureAdvice);
        }

        // NotFound is reached only by an authorised caller.
        if (foundClient == null)
        {
            audit.RecordFailure("ActionGetClientById", AuditableResourceType.Client, id, "");
            return NotFound();
        }

        // The audit entry records the id exactly as supplied, which may be either the internal Id
        // or the ClientId.
        audit.RecordSuccess("ActionGetClientById", AuditableResourceType.Client, id,
            foundClient.ClientName,
            new FormattedString("SuccessGetClientById", audit.GetResourceActor().DisplayName,
                foundClient.ClientName));

        var warnings = new List<string>();
        var mcpDto = await clientMapper.MapToMcpDto((DuendeClient)foundClient, warnings);
        return Ok(new McpResponseDto(mcpDto, warnings));
    }

    public async Task<IActionResult> DeleteClient(string id)
    {
        // Permission checks, auditing and the response all come from the internal controller; this
        // method adds nothing.
        return await clientsInternalController.Delete(id);
    }

    // region OIDC Client Management
    private async Task<IActionResult> CreateOidcClient(
        GenericClientType clientType,
        string clientId,
        string clientName,
        string description,
        string displayUrl,
        string logoUrl,
        bool requireConsent,
        List<string> callbackUrls,
        List<string> logoutUrls,
        List<SecretMcpDto>? clientSecrets,
        List<string> allowedScopes,
        int? cibaPollingInterval = null,
        int? cibaLifetime = null)
    {
        // Every OIDC create method arrives here; permission is checked first, against a probe
        // client that carries only the requested type.
        var auth = await authorizationHandler.CanCreate(new DuendeClient { ClientType = clientType });

        if (!auth.IsAuthorized)
        {
            audit.RecordUnauthorizedFailure("ActionCreateClient", AuditableResourceType.Client, "", clientName);
            return Unauthorized(auth.FailureAdvice);
        }

        // A blank id or one with a space is audited, unlike the name check below. ClientId and
        // ClientName are then stored without trimming, so a name keeps any surrounding spaces.
        if (string.IsNullOrWhiteSpace(clientId) || clientId.Contains(' '))
        {
            audit.RecordFailure("ActionCreateClient", AuditableResourceType.Client, "", "");
            return BadRequest("Client ID cannot be null or contain whitespaces");
        }

        if (string.IsNullOrWhiteSpace(clientName))
        {
            return BadRequest("Client Name cannot be null or empty.");
        }

        // Unknown scopes throw McpException from here, before the callback check, and this method
        // does not catch it.
        await EnsureScopesExist(allowedScopes);
        var warnings = new List<string>();

        var oidcClient = new NewGenericWizardClient
        {
            ClientType = clientType,
            ClientId = clientId,
            ClientName = clientName,
            Description = description,
            RequireConsent = requireConsent,
            AllowedScopes = EnsureOpenIdScopeIncluded(allowedScopes, warnings),
        };
        // Only these six types take redirect, logout, display and logo URLs. Machine, Ciba and
        // Device skip the block, so URLs passed with them are not stored and no callback URL is
        // required.
        if (clientType == GenericClientType.ServerSide ||
            clientType == GenericClientType.LegacyClientSide ||
            clientType == GenericClientType.Native ||
            clientType == GenericClientType.BrowserBased ||
            clientType == GenericClientType.ServerSidePKCE ||
            clientType == GenericClientType.NativePKCE)
        {
            // Process redirect URIs
            if (callbackUrls == null || callbackUrls.Count == 0)
            {
                // Only the URL-taking types reach this check, so for example a Machine client with
                // no callbacks is accepted.
                return BadRequest("At least one callback URL must be provided.");
            }

            //enforce https
            ValidateUrlsAreHttps(callbackUrls, warnings, "callback URL");
            // Each callback is trimmed after the HTTPS check, so the warning shows the URL
            // untrimmed.
            oidcClient.RedirectUris = callbackUrls.Select(x => x.Trim()).ToList();

            //enforce https
            ValidateUrlsAreHttps(logoutUrls, warnings, "logout URL");
            // A null logout list is not warned about and becomes an empty list.
            oidcClient.PostLogoutRedirectUris = (logoutUrls ?? new List<string>()).Select(x => x.Trim()).ToList();

            // Set optional fields with null checks
            //enforce https
            ValidateUrlIsHttps(displayUrl, warnings, "display URL");
            // A null display or logo URL stays null and adds no warning.
            oidcClient.ClientUri = displayUrl?.Trim();
            //enforce https
            ValidateUrlIsHttps(logoUrl, warnings, "logo URL");
            oidcClient.LogoUri = logoUrl?.Trim();
        }

        // At most one warning is added for all the secrets; each secret DTO is then converted by
        // DtoMappers.ToSecret, and a null list becomes an empty list.
        ValidateSecretsAreSecure(clientSecrets, warnings);
        // Process client secrets
        oidcClient.Secrets = clientSecrets?.Select(s =>
            DtoMappers.ToSecret(s)).ToList() ?? new List<Secret>();

        // Set CIBA-specific fields if provided
        if (clientType == GenericClientType.CIBAMachine)
        {
            // These fallbacks apply only when the values are null, which the CIBA create method
            // never passes.
            oidcClient.PollingInterval = cibaPollingInterval ?? 5;
            oidcClient.CibaLifetime = cibaLifetime ?? 300;
        }

        // The service is chosen by the concrete type, which differs for PKCE and non-PKCE variants
        // of the same flow.
        var service = serviceFactory.Create(clientType);
        var result = await service.WizardCreate(oidcClient);
        if (!result.Succeeded)
        {
            if (result.Errors.Any(x => x.Code == "QuotaReached"))
            {
                audit.RecordFailure("ActionCreateClient", AuditableResourceType.Client);
                var error = result.Errors.FirstOrDefault(x => x.Code == "QuotaReached")?.Description;
                return new QuotaReachedResult(error);
            }

            audit.RecordFailure("ActionCreateClient", AuditableResourceType.Client, "",
                oidcClient.ClientName);
            return BadRequest(result.Errors.FirstOrDefault()?.Description);
        }

        // The client is reloaded by its ClientId to get the generated Id used in the link, the
        // audit entry and the Location route.
        var createdClient = await service.GetByClientId(oidcClient.ClientId);
        var mcpDto = await clientMapper.MapToMcpDto((DuendeClient)createdClient, warnings);
        
        // Every type except BrowserBased and Device gets the secrets link; for Machine it reads
        // {UIUrl}/en-GB/clients/{Id}/secrets, built with the new client's Id.
        if (clientType != GenericClientType.BrowserBased && clientType != GenericClientType.Device)
        {
            warnings.Add(
                $"Client secrets can be configured here: {adminuiConfig.UIUrl}/en-GB/clients/{createdClient.Id}/secrets");
        }

        // The change description comes from the submitted wizard model rather than from the
        // reloaded client.
        audit.RecordSuccess("ActionCreateClient", AuditableResourceType.Client, createdClient.Id,
            oidcClient.ClientName,
            new FormattedString("SuccessCreateClient", audit.GetResourceActor().DisplayName,
                createdClient.ClientName,
                auditDescription.BuildCreateDescription(oidcClient)));

        // The Location and body have the same shape as in the SAML and WS-Fed create methods.
        return CreatedAtAction("GetById", "Clients", new { id = createdClient.Id },
            new McpResponseDto(mcpDto, warnings));
    }

    //OIDC, SAML and WS-Federation client update
    private async Task<IActionResult> UpdateClient(
        SsoProtocol ssoProtocol,
        string id,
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
        UpdateOthersMcpDto? othersSection = null,
        UpdateSamlMcpDto? samlSection = null,
        UpdateRelyingPartyMcpDto? relyingPartySection = null)
    {
        // One service serves every protocol on update; the protocol is enforced below by comparing
        // the stored client's type.
        var service = serviceFactory.Create();
        // A blank id is refused and audited before the lookup and the permission check.
        if (string.IsNullOrWhiteSpace(id))
        {
            audit.RecordFailure("ActionUpdateClient", AuditableResourceType.Client);
            return BadRequest("id cannot be null");
        }

        // Casting a null result keeps it null, so a missing client still reaches the permission
        // check.
        var foundClient = (DuendeClient)await service.GetById(id);
        // A missing client is checked against an empty BaseClient, so a caller without rights gets
        // Unauthorized before learning whether the id exists.
        var auth = await authorizationHandler.CanUpdate((IAuthorizationResource?)foundClient ?? new BaseClient());
        if (!auth.IsAuthorized)
        {
            // The id and name are read null-safely because the client may not have been found.
            audit.RecordUnauthorizedFailure("ActionUpdateClient", AuditableResourceType.Client,
                foundClient?.Id, foundClient?.ClientName);
            return Unauthorized(auth.FailureAdvice);
        }

        if (foundClient == null)
        {
            audit.RecordFailure("ActionUpdateClient", AuditableResourceType.Client, id, null);
            return NotFound();
        }

        // Any type other than Saml or WsFed counts as OIDC, whereas SAML and WS-Fed updates
        // require their exact type.
        if (ssoProtocol == SsoProtocol.OIDC && foundClient.ClientType is GenericClientType.Saml or GenericClientType.WsFed)
        {
            audit.RecordFailure("ActionUpdateClient", AuditableResourceType.Client, foundClient.Id,
                foundClient.ClientName);
            return BadRequest("Client is not a OIDC client type.");
        }
        if (ssoProtocol == SsoProtocol.SAML && foundClient.ClientType != GenericClientType.Saml)
        {
            audit.RecordFailure("ActionUpdateClient", AuditableResourceType.Client, foundClient.Id,
                foundClient.ClientName);
            return BadRequest("Client is not a SAML client type.");
        }
        if (ssoProtocol == SsoProtocol.WS_FED && foundClient.ClientType != GenericClientType.WsFed)
        {
            audit.RecordFailure("ActionUpdateClient", AuditableResourceType.Client, foundClient.Id,
                foundClient.ClientName);
            return BadRequest("Client is not a Ws-Federation client type.");
        }

        // A call that names a client but gives no section, such as UpdateSamlClient with only an
        // id, is refused and audited here.
        if (detailsSection == null && applicationUrlsSection == null && secretsSection == null &&
            resourcesSection == null && cibaSection == null && authenticationRequestSection == null &&
            consentSection == null && tokensSection == null && refreshTokensSection == null &&
            singleSignOutSection == null && deviceFlowSection == null && claimsSection == null &&
            identityProvidersSection == null && dpopSection == null && othersSection == null && samlSection == null && relyingPartySection == null)
        {
            audit.RecordFailure("ActionUpdateClient", AuditableResourceType.Client, foundClient.Id,
                foundClient.ClientName);
            return BadRequest("At least one section must be provided to update the client.");
        }

        var warnings = new List<string>();
        //foundClient is a snapshot of the client before updates are applied. The actual client will have updates applied
        var clientToUpdate = DuendeDtoMappers.ToDuendeClient(foundClient.ToDto());
        try
        {
            // Sections are applied in this fixed order to one object, so a later section sees what
            // the earlier ones changed; sections that were not given are passed as null.
            clientValidator.UpdateAuthenticationRequest(clientToUpdate, authenticationRequestSection);

            // hasCustomGrant is true when any grant on the stored client is missing from
            // GrantTypes.GetAll(), such as a made-up 'custom_x'. It is read from foundClient, so
            // changes made to clientToUpdate do not affect it.
            var grantTypesList = GrantTypes.GetAll();
            var hasCustomGrant = foundClient.AllowedGrantTypes.Any(gt => !grantTypesList.Contains(gt));

            clientValidator.UpdateDetails(clientToUpdate, detailsSection);
            clientValidator.UpdateApplicationUrls(clientToUpdate, applicationUrlsSection, hasCustomGrant);
            // The secrets step receives the warnings list as well, so its notes reach the
            // response.
            clientValidator.UpdateSecrets(clientToUpdate, secretsSection, hasCustomGrant, warnings);
            await clientValidator.UpdateResources(clientToUpdate, resourcesSection);
            clientValidator.UpdateCiba(clientToUpdate, cibaSection);
            clientValidator.UpdateConsent(clientToUpdate, consentSection, hasCustomGrant);
            clientValidator.UpdateTokens(clientToUpdate, tokensSection);
            clientValidator.UpdateRefreshTokens(clientToUpdate, refreshTokensSection, hasCustomGrant);
            clientValidator.UpdateSingleSignOut(clientToUpdate, singleSignOutSection, hasCustomGrant);
            clientValidator.UpdateDeviceFlow(clientToUpdate, deviceFlowSection, hasCustomGrant);
            clientValidator.UpdateClaims(clientToUpdate, claimsSection);
            clientValidator.UpdateIdentityProviders(clientToUpdate, identityProvidersSection, hasCustomGrant);
            clientValidator.UpdateDpop(clientToUpdate, dpopSection, hasCustomGrant);
            clientValidator.UpdateOthers(clientToUpdate, othersSection);
            // The SAML and relying-party steps run for every protocol and are given null when
            // their section was not supplied.
            await samlValidator.UpdateSaml(clientToUpdate, samlSection, warnings);
            await wsFedValidator.UpdateRelyingParty(clientToUpdate, relyingPartySection);
        }
        catch (McpException ex)
        {
            audit.RecordFailure("ActionUpdateClient", AuditableResourceType.Client, foundClient.Id,
                foundClient.ClientName);
            return BadRequest(ex.Message);
        }

        // The store is written once, with all sections applied together.
        var result = await service.Update(clientToUpdate);
        if (!result.Succeeded)
        {
            // This failure entry uses the id as supplied, whereas the earlier failures use
            // foundClient.Id.
            audit.RecordFailure("ActionUpdateClient", AuditableResourceType.Client, id,
                foundClient.ClientName);
            return BadRequest(result.Errors.FirstOrDefault()?.Description);
        }

        // The audit change text compares the stored snapshot with the updated client, so it lists
        // only the fields that changed.
        audit.RecordSuccess("ActionUpdateClient", AuditableResourceType.Client, id,
            foundClient.ClientName,
            new FormattedString("SuccessUpdateClient", audit.GetResourceActor().DisplayName,
                foundClient.ClientName,
                auditDescription.BuildUpdateDifferencesDescription(foundClient.ToDto(), clientToUpdate.ToDto())));
        // The reload uses clientToUpdate.ClientId, the value after the sections were applied, so
        // the returned DTO reflects what was stored.
        var updatedClient = await service.GetByClientId(clientToUpdate.ClientId);
        var mcpDto = await clientMapper.MapToMcpDto((DuendeClient)updatedClient, warnings);
        return Ok(new McpResponseDto(mcpDto, warnings));
    }
    // endregion

    // region helpers
    private void ValidateUrlsAreHttps(List<string> url, List<string> warnings, string urlType)
    {
        // A null list is skipped, so optional lists such as logout URLs add no warning.
        if (url != null)
        {
            foreach (var u in url)
            {
                // Each URL is checked on its own, so two plain-HTTP callbacks add two warnings.
                ValidateUrlIsHttps(u, warnings, urlType);
            }
        }
    }

    private void ValidateUrlIsHttps(string url, List<string> warnings, string urlType)
    {
        if (url != null &&
            !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            warnings.Add($"The {urlType} '{url}' does not use HTTPS. It is recommended to use HTTPS for security reasons.");
        }
    }

    private void EnforceUrlIsHttp(string url, List<string> warnings, string urlType)
    {
        if (string.IsNullOrWhiteSpace(url) ||
            (!url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
             && !url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)))
        {
            throw new McpException(
                $"The {urlType} '{url}' must start with either HTTP or HTTPS.");
        }

        // An http URL passes the first check but still adds the HTTPS warning; https adds nothing.
        if (url != null &&
            !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            warnings.Add($"The {urlType} '{url}' does not use HTTPS. It is recommended to use HTTPS for security reasons.");
        }
    }

    private List<string> EnsureOpenIdScopeIncluded(List<string>? allowedScopes, List<string> warnings)
    {
        // When a list is given, openid is added to the caller's own list, which is then returned;
        // a null list becomes a new list.
        var scopes = allowedScopes ?? new List<string>();
        // The match is case-sensitive, so a list holding "OpenId" still gets "openid" added, along
        // with a warning.
        if (!scopes.Contains("openid"))
        {
            scopes.Add("openid");
            warnings.Add("The 'openid' scope was added to the allowed scopes as it is required for OIDC clients.");
        }
        return scopes;
    }

    /// <summary>
    /// Each name is looked up first as an API scope, then as an identity resource; the first name
    /// found in neither throws, so N scopes cost up to 2N sequential lookups.
    /// </summary>
    private async Task EnsureScopesExist(List<string> allowedScopes)
    {
        // A null scope list passes; EnsureOpenIdScopeIncluded later replaces it with a list
        // holding only openid.
        if (allowedScopes != null)
        {
            foreach (var scope in allowedScopes)
            {
                var apiScope = await apiResourceService.GetScopeByName(scope);
                if (apiScope == null)
                {
                    var identityScope = await identityResourceService.GetByIdentityResourceName(scope);
                    if (identityScope == null)
                    {
                        throw new McpException(
                            $"The scope '{scope}' does not exist as an API scope or Identity resource.");
                    }
                }
            }
        }
    }
    private void ValidateSecretsAreSecure(List<SecretMcpDto>? secrets, List<string> warnings)
    {
        // A null secret list adds no warning.
        if (secrets != null)
        {
            foreach (var s in secrets)
            {
                // The type is compared ignoring case, so "sharedsecret" counts too; a secret of
                // any other type adds nothing.
                if (s.Type.ToLower() == "SharedSecret".ToLower() ||
                    s.Type.ToLower() == "X509CertificateBase64".ToLower())
                {
                    warnings.Add(
                        $"Delete this conversation to avoid having secrets stored in the chat history.");
                    // Returning on the first match keeps the warning to one, however many secrets
                    // match.
                    return;
                }
            }
        }
    }
    // endregion
}
