/*
 * Wraps another authorization handler and applies licence restrictions when starter mode is on.
 * Each public check first asks the licence service whether starter mode is active. If so, a fixed
 * rule set decides and the wrapped handler is never consulted; otherwise the call passes straight
 * through. The starter rules ignore user permissions: they block certain client types on create or
 * update, check client and user quotas on update, and refuse DynamicAuthentication, audit and
 * importExportModel resources for every access type. Everything else is allowed.
 */
using System;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;

namespace GalviZa.Manager.Authorization
{
    public class StarterModeAuthorizationHandler : IAuthorizationHandler
    {
        /// <summary>
        /// The wrapped handler, which makes the permission decision when starter mode is off.
        /// </summary>
        private readonly IAuthorizationHandler component;
        private readonly ILicenseValidationService licenseValidationService;

        public StarterModeAuthorizationHandler(IAuthorizationHandler component, ILicenseValidationService licenseValidationService)
        {
            this.component = component ?? throw new ArgumentNullException(nameof(component));
            this.licenseValidationService = licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
        }

        /// <summary>
        /// Returns a decision without looking at the user's identity; resource type and access type
        /// alone select the rule.
        /// </summary>
        private async Task<IAuthorizationResult> CanStarterModeAccess(IAuthorizationResource resource, AccessType accessType)
        {
            if (resource.ResourceType == "client")
            {
                //Dont allow these clienttypes to be created
                if (accessType == AccessType.Create || accessType == AccessType.Update)
                {
                    // The type check applies only when the resource is a Client instance. Any
                    // other "client" resource skips the type block but still faces the quota check
                    // on update.
                    if (resource is Client client)
                    {
                        // A client being created or updated with any of these types is refused
                        // regardless of quota.
                        if (client.ClientType == GenericClientType.WebHosted || client.ClientType == GenericClientType.NativeImplicit ||
                            client.ClientType == GenericClientType.Saml ||
                            client.ClientType == GenericClientType.Saml2 ||
                            client.ClientType == GenericClientType.WSFedSaml ||
                            client.ClientType == GenericClientType.WSFedSaml2 ||
                            client.ClientType == GenericClientType.WSFed ||
                            client.ClientType == GenericClientType.OpenIdConnectBasic ||
                            client.ClientType == GenericClientType.OpenIdConnectHyrbid
                           )
                        {
                            // Starter-mode refusals carry no advice strings, unlike the permission
                            // handlers' message.
                            return AuthorizationResult.Failed();
                        }
                    }

                    //Dont allow those with already registered clients to 
                    if (accessType == AccessType.Update && !await licenseValidationService.IsWithinClientQuota(0))
                        return AuthorizationResult.Failed();
                }
            }
            else if (resource.ResourceType == "user")
            {
                // Only updates are quota-checked for users; creating or viewing a user passes in
                // starter mode.
                if (accessType == AccessType.Update && !await this.licenseValidationService.IsWithinUserQuota(false))
                    return AuthorizationResult.Failed();
            }
            else if (resource.ResourceType == "DynamicAuthentication"
                || resource.ResourceType == "audit"
                || resource.ResourceType == "importExportModel")
            {
                // Refused for every access type, including View, so these areas are unreachable in
                // starter mode.
                return AuthorizationResult.Failed();
            }

            // Any resource type or access combination not caught above, including deletes and
            // claim application, is allowed.
            return AuthorizationResult.Success;
        }

        public async Task<IAuthorizationResult> CanApplyClaim(IAuthorizationResource container, ClaimDto claim)
        {
            // Starter mode is queried on every call rather than cached, so a licence change takes
            // effect on the next check. The claim itself is ignored by the starter rules.
            var isStarterMode = await this.licenseValidationService.IsStarterMode();
            if(isStarterMode)
                return await this.CanStarterModeAccess(container, AccessType.ApplyClaim);

            // Outside starter mode this handler adds nothing; the wrapped handler's result is
            // returned unchanged.
            return await component.CanApplyClaim(container, claim);
        }

        public async Task<IAuthorizationResult> CanCreate(IAuthorizationResource resource)
        {
            var isStarterMode = await this.licenseValidationService.IsStarterMode();
            if(isStarterMode)
                return await this.CanStarterModeAccess(resource, AccessType.Create);

            return await component.CanCreate(resource);
        }

        public async Task<IAuthorizationResult> CanDelete(IAuthorizationResource resource)
        {
            var isStarterMode = await this.licenseValidationService.IsStarterMode();
            if (isStarterMode)
                return await this.CanStarterModeAccess(resource, AccessType.Delete);

            return await component.CanDelete(resource);
        }

        public async Task<IAuthorizationResult> CanUpdate(IAuthorizationResource resource)
        {
            var isStarterMode = await this.licenseValidationService.IsStarterMode();
            if (isStarterMode)
                return await this.CanStarterModeAccess(resource, AccessType.Update);

            return await component.CanUpdate(resource);
        }

        public async Task<IAuthorizationResult> CanView(IAuthorizationResource resource)
        {
            var isStarterMode = await this.licenseValidationService.IsStarterMode();
            if (isStarterMode)
                return await this.CanStarterModeAccess(resource, AccessType.View);

            return await component.CanView(resource);
        }
    }
}
