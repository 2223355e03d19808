/*
 * Decorates another authorization handler so that starter-mode licensing takes over when it is
 * active. Each public check first asks the license service whether starter mode is on; if it is,
 * only the starter rules in CanStarterModeAccess decide and the wrapped handler is not consulted,
 * otherwise the call goes straight to the wrapped handler. Subclasses supply the client-specific
 * rule through CanCreateClientInStarterMode.
 */
using Microsoft.AspNetCore.Authorization;

using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Models;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.Authorization;

public abstract class StarterModeAuthorizationHandler<TClient> : IAuthorizationHandler
    where TClient : Client
{
    private readonly IAuthorizationHandler component;
    private readonly ILicenseValidationService licenseValidationService;
    
    /// <summary>
    /// Decides for client creates and updates in starter mode; it can be passed null when the
    /// resource is not a TClient.
    /// </summary>
    public abstract bool CanCreateClientInStarterMode(TClient client);

    public StarterModeAuthorizationHandler(IAuthorizationHandler component, ILicenseValidationService licenseValidationService)
    {
        this.component = component ?? throw new ArgumentNullException(nameof(component));
        this.licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
    }

    /// <summary>
    /// Starter rules default to success; only the explicit branches below deny access.
    /// </summary>
    private async Task<IAuthorizationResult> CanStarterModeAccess(IAuthorizationResource resource, AccessType accessType)
    {
        if (resource.ResourceType == "client") {
            if (accessType == AccessType.Create || accessType == AccessType.Update) {
                // The as cast yields null for a client resource that is not a TClient, and that
                // null is passed on.
                if (!CanCreateClientInStarterMode(resource as TClient)) {
                    return AuthorizationResult.Failed();
                }
                if (resource is TClient client) {
                    if (!CanCreateClientInStarterMode(client)) {
                        return AuthorizationResult.Failed();
                    }
                }
                // Only updates also need the client quota check; a create that passes the client
                // rule succeeds without it.
                if (accessType == AccessType.Update && !await this.licenseValidationService.IsWithinClientQuota(0)) {
                    return AuthorizationResult.Failed();                    
                }
            }
        }
        else if (resource.ResourceType == "user") {            
            // For users, only updates are limited, by the user quota; create, view and delete
            // succeed.
            if (accessType == AccessType.Update && !await this.licenseValidationService.IsWithinUserQuota(false)) {
                return AuthorizationResult.Failed();                    
            }
        }
        else if (resource.ResourceType == "DynamicAuthentication" || resource.ResourceType == "audit" || resource.ResourceType == "importExportModel") {
            return AuthorizationResult.Failed();
        }

        // Any other resource type, and client access other than create or update, such as
        // ApplyClaim, View or Delete, ends here with success.
        return AuthorizationResult.Success;
    }

    public async Task<IAuthorizationResult> CanApplyClaim(IAuthorizationResource container, ClaimDto claim)
    {
        // The mode is queried on every call, so a licence change takes effect on the next check;
        // in starter mode the claim itself is ignored.
        if (await this.licenseValidationService.IsStarterMode()) {
            return await CanStarterModeAccess(container, AccessType.ApplyClaim);
        }
        return await this.component.CanApplyClaim(container, claim);
    }

    public async Task<IAuthorizationResult> CanCreate(IAuthorizationResource resource)
    {
        if (await this.licenseValidationService.IsStarterMode()) {
            return await CanStarterModeAccess(resource, AccessType.Create);
        }
        return await this.component.CanCreate(resource);
    }

    public async Task<IAuthorizationResult> CanDelete(IAuthorizationResource resource)
    {
        if (await this.licenseValidationService.IsStarterMode()) {
            return await CanStarterModeAccess(resource, AccessType.Delete);
        }
        return await this.component.CanDelete(resource);
    }

    public async Task<IAuthorizationResult> CanUpdate(IAuthorizationResource resource)
    {
        if (await this.licenseValidationService.IsStarterMode()) {
            return await CanStarterModeAccess(resource, AccessType.Update);
        }
        return await this.component.CanUpdate(resource);
    }

    public async Task<IAuthorizationResult> CanView(IAuthorizationResource resource)
    {
        if (await this.licenseValidationService.IsStarterMode()) {
            return await CanStarterModeAccess(resource, AccessType.View);
        }
        return await this.component.CanView(resource);
    }
}
