/*
 * Decides whether the current HTTP request's user may view, change or attach claims to an admin
 * resource by comparing the user's claims with permission levels. A resource type string is first
 * mapped to one permission category. That category is then expanded into a list of permissions,
 * which goes to the permission service together with the request user's claims. Viewing lists
 * read-only and full variants, while create, update and delete share one stricter list. Applying a
 * claim instead consults an access policy definition loaded asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces;
using Microsoft.AspNetCore.Http;

namespace GalviZa.Manager.Authorization
{
    public class ClaimAuthorizationHandler : IAuthorizationHandler
    {
        /// <summary>
        /// Decides whether a set of claims satisfies the permission list built by the mapping
        /// methods below.
        /// </summary>
        private readonly IMapClaimsToPermissions permissionService;
        /// <summary>
        /// Supplies the current request's user; every check reads HttpContext.User, so these
        /// methods need an active request.
        /// </summary>
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly IProvideClaimsToPermissionsPolicy provideClaimsToPermissionsPolicy;

        public ClaimAuthorizationHandler(IMapClaimsToPermissions permissionService, IHttpContextAccessor httpContextAccessor, IProvideClaimsToPermissionsPolicy provideClaimsToPermissionsPolicy)
        {
            this.permissionService = permissionService ?? throw new ArgumentNullException(nameof(permissionService));
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            this.provideClaimsToPermissionsPolicy = provideClaimsToPermissionsPolicy ?? throw new ArgumentNullException(nameof(provideClaimsToPermissionsPolicy));
        }

        /// <summary>
        /// Given a resource determine the permission type required to view/create/update/delete the resource
        /// </summary>
        private Permission MapResourceToPermissionType(IAuthorizationResource resource)
        {
            // Matching is exact and case-sensitive. Any type not listed, for example
            // "importExportModel", falls to All, so the lists built from it contain only the All
            // and AllReadOnly baseline entries. A null resource throws NullReferenceException
            // here.
            switch (resource.ResourceType)
            {
                case "client":
                case "protectedResource":
                case "scope":
                case "identityResource":
                case "claimType":
                case "DynamicAuthentication":
                    return Permission.AuthorizationServerManager;

                case "serverSideSession":
                case "user":
                case "role":
                    return Permission.UserManager;

                case "audit":
                    return Permission.Auditer;

                default:
                    return Permission.All;
            }
        }

        /// <summary>
        /// Given a resource map this to a list of permissions required to view it
        /// </summary>
        private List<Permission> MapToViewPermissionsNeeded(IAuthorizationResource resource)
        {
            // These baseline entries are present for every resource, so holders of All or
            // AllReadOnly are offered access to view anything.
            var permissions = new List<Permission>
            {
                Permission.All,
                Permission.AllReadOnly
            };

            // For example, "user" maps to UserManager, giving {All, AllReadOnly, UserManager,
            // UserManagerReadOnly}. A resource that maps to All matches no case and keeps only the
            // baseline.
            switch (MapResourceToPermissionType(resource))
            {
                case Permission.AuthorizationServerManager:
                    permissions.Add(Permission.AuthorizationServerManagerReadOnly);
                    permissions.Add(Permission.AuthorizationServerManager);
                    break;
                case Permission.UserManager:
                    permissions.Add(Permission.UserManager);
                    permissions.Add(Permission.UserManagerReadOnly);
                    break;
                case Permission.Auditer:
                    permissions.Add(Permission.Auditer);
                    break;
            }

            return permissions;
        }

        /// <summary>
        /// Given a resource map the resource to a list of permissions required to crate/update/delete the resource
        /// </summary>
        private List<Permission> MapToCreateUpdateDeletePermissionsNeeded(IAuthorizationResource resource)
        {
            // No read-only permission is ever added here, so read-only holders never pass create,
            // update or delete checks.
            var permissionNeeded = new List<Permission>
            {
                Permission.All,
            };

            // For example, "scope" maps to AuthorizationServerManager, giving {All,
            // AuthorizationServerManager}; an unknown type leaves just {All}.
            switch (MapResourceToPermissionType(resource))
            {
                case Permission.AuthorizationServerManager:
                    permissionNeeded.Add(Permission.AuthorizationServerManager);
                    break;
                case Permission.UserManager:
                    permissionNeeded.Add(Permission.UserManager);
                    break;
                case Permission.Auditer:
                    permissionNeeded.Add(Permission.Auditer);
                    break;
            }

            return permissionNeeded;
        }

        public IAuthorizationResult CanCreateUpdateDeleteResources(IAuthorizationResource resource)
        {
            var permissionsNeeded = MapToCreateUpdateDeletePermissionsNeeded(resource);

            // The permission list is converted to an array for the permission service and checked
            // against the current request user's claims.
            var isAUthorized = permissionService.HasPermission(httpContextAccessor.HttpContext.User.Claims, permissionsNeeded.ToArray());
            if (!isAUthorized)
            {
                return AuthorizationResult.Failed("User does not have the correct permissions");
            }

            return AuthorizationResult.Success;
        }

        /// <summary>
        /// Check to see if the user can view a resource
        /// </summary>
        public Task<IAuthorizationResult> CanView(IAuthorizationResource resource)
        {
            // The check itself is synchronous; Task.FromResult only wraps the result to fit the
            // async interface.
            var isAuthorized = permissionService.HasPermission(httpContextAccessor.HttpContext.User.Claims, MapToViewPermissionsNeeded(resource).ToArray());
            return Task.FromResult(isAuthorized ? AuthorizationResult.Success : AuthorizationResult.Failed("User does not have the correct permissions"));
        }

        /// <summary>
        /// Check to see if the user can create a resource
        /// </summary>
        public Task<IAuthorizationResult> CanCreate(IAuthorizationResource resource)
        {
            // Create, update and delete share one rule set, so changing the mapping for one
            // changes all three.
            return Task.FromResult(CanCreateUpdateDeleteResources(resource));
        }

        /// <summary>
        /// Check to see if the user can update a resource
        /// </summary>
        public Task<IAuthorizationResult> CanUpdate(IAuthorizationResource resource)
        {
            return Task.FromResult(CanCreateUpdateDeleteResources(resource));
        }

        /// <summary>
        /// Check to see if the user can delete a resource
        /// </summary>
        public Task<IAuthorizationResult> CanDelete(IAuthorizationResource resource)
        {
            return Task.FromResult(CanCreateUpdateDeleteResources(resource));
        }

        /// <summary>
        /// Check to see if the user can apply this claim to serverside sessions/clients/resources/identity-resources
        /// </summary>
        /// <param name="container">The container client/resource/identity-resource that contains the claims that will be checked</param>
        /// <param name="claim">The claim that will be checked against</param>
        public async Task<IAuthorizationResult> CanApplyClaim(IAuthorizationResource container, ClaimDto claim)
        {
            // Only the claim is null-checked; the container is not read by this method.
            if(claim == null)
                throw new ArgumentNullException(nameof(claim));

            var userIdentity = httpContextAccessor.HttpContext.User.Claims;
            // Holders of All bypass the policy lookup entirely, so they may apply any claim.
            if (permissionService.HasPermission(userIdentity, new[] { Permission.All }))
                return AuthorizationResult.Success;

            // The policy definition is fetched on every call that gets past the All check.
            var accessPolicyDefinition = await provideClaimsToPermissionsPolicy.GetAccessPolicyDefinition();
            // Both type and value must match exactly, so policy entry (role, admin) covers
            // role=admin but not role=reader.
            var canApplyClaim = accessPolicyDefinition.PolicyClaims.FirstOrDefault(x => x.Type == claim.Type && x.Value == claim.Value);
            // Claims absent from the policy are free for anyone to apply. Claims listed in the
            // policy are refused to everyone but holders of All.
            if (canApplyClaim == null)
                return AuthorizationResult.Success;

            return AuthorizationResult.Failed("User does not have the correct permissions");
        }
    }
}
