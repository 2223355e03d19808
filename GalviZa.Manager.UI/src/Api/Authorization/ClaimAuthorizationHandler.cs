/*
 * Decides access from the current user's permission claims. Each resource type maps to one
 * permission family. View lists accept read-only variants, while create, update and delete lists
 * hold only full permissions, and every list includes Permission.All. The lists go to the
 * permission-mapping service together with the request's claims. Applying a claim also consults
 * the claims-to-permissions policy loaded asynchronously from the policy provider.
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

using GalviZa.Manager.Authorization;

namespace GalviZa.Manager.Api.Authorization;

public partial class ClaimAuthorizationHandler : IAuthorizationHandler
{
   private readonly IMapClaimsToPermissions permissionService;
   private readonly IHttpContextAccessor httpContextAccessor;
   private readonly IProvideClaimsToPermissionsPolicy provideClaimsToPermissionsPolicy;

   public ClaimAuthorizationHandler(IMapClaimsToPermissions permissionService, IHttpContextAccessor httpContextAccessor, IProvideClaimsToPermissionsPolicy provideClaimsToPermissionsPolicy)
   {
      // All three dependencies are required; a null argument throws at construction.
      this.permissionService = permissionService ?? throw new ArgumentNullException(nameof(permissionService));
      this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
      this.provideClaimsToPermissionsPolicy = provideClaimsToPermissionsPolicy ?? throw new ArgumentNullException(nameof(provideClaimsToPermissionsPolicy));
   }

   /// <summary>
   /// Unrecognised types, including null, fall to the default and yield Permission.All, which
   /// matches no case in the callers' switches and so leaves only their base entries in the list.
   /// </summary>
   private Permission MapResourceToPermissionType(IAuthorizationResource resource)
   {
      switch (resource.ResourceType)
      {
         case "client":
         case "protectedResource":
         case "identityResource":
         case "claimType":
            return Permission.AuthorizationServerManager;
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
   /// Example: a "user" resource gives All, AllReadOnly, UserManager and UserManagerReadOnly, while
   /// an "audit" resource adds only Auditer because no read-only variant is added for it.
   /// </summary>
   private List<Permission> MapToViewPermissionsNeeded(IAuthorizationResource resource)
   {
      var requiredPermissions = new List<Permission>
      {
         Permission.All,
         Permission.AllReadOnly,
      };

      // The resource's permission family chooses which extra entries are appended after the base
      // pair.
      var resourcePermission = MapResourceToPermissionType(resource);
      switch (resourcePermission)
      {
         case Permission.AuthorizationServerManager:
            requiredPermissions.Add(Permission.AuthorizationServerManagerReadOnly);
            requiredPermissions.Add(Permission.AuthorizationServerManager);
            break;
         case Permission.UserManager:
            requiredPermissions.Add(Permission.UserManager);
            requiredPermissions.Add(Permission.UserManagerReadOnly);
            break;
         case Permission.Auditer:
            requiredPermissions.Add(Permission.Auditer);
            break;
      }

      return requiredPermissions;
   }

   /// <summary>
   /// Unlike the view list, no read-only permission is included: a "client" resource gives All and
   /// AuthorizationServerManager.
   /// </summary>
   private List<Permission> MapToCreateUpdateDeletePermissionsNeeded(IAuthorizationResource resource)
   {
      var requiredPermissions = new List<Permission>
      {
         Permission.All,
      };

      var resourcePermission = MapResourceToPermissionType(resource);
      switch (resourcePermission)
      {
         case Permission.AuthorizationServerManager:
            requiredPermissions.Add(Permission.AuthorizationServerManager);
            break;
         case Permission.UserManager:
            requiredPermissions.Add(Permission.UserManager);
            break;
         case Permission.Auditer:
            requiredPermissions.Add(Permission.Auditer);
            break;
      }

      return requiredPermissions;
   }

   /// <summary>
   /// Shared by create, update and delete, so all three apply identical rules to a given resource
   /// type; the claims are read from the current request's user.
   /// </summary>
   public IAuthorizationResult CanCreateUpdateDeleteResources(IAuthorizationResource resource)
   {
      var requiredPermissions = MapToCreateUpdateDeletePermissionsNeeded(resource);

      var hasPermission = permissionService.HasPermission(httpContextAccessor.HttpContext.User.Claims,
         requiredPermissions.ToArray());

      if (!hasPermission)
      {
         return AuthorizationResult.Failed("User does not have the correct permissions");
      }

      return AuthorizationResult.Success;
   }

   /// <summary>
   /// Synchronous work wrapped in a completed task to satisfy the asynchronous interface.
   /// </summary>
   public Task<IAuthorizationResult> CanView(IAuthorizationResource resource)
   {
      var hasPermission = permissionService.HasPermission(httpContextAccessor.HttpContext.User.Claims,
         MapToViewPermissionsNeeded(resource).ToArray());

      return Task.FromResult(hasPermission ? AuthorizationResult.Success : AuthorizationResult.Failed("User does not have the correct permissions"));
   }

   public Task<IAuthorizationResult> CanCreate(IAuthorizationResource resource)
   {
      return Task.FromResult(CanCreateUpdateDeleteResources(resource));
   }

   public Task<IAuthorizationResult> CanUpdate(IAuthorizationResource resource)
   {
      return Task.FromResult(CanCreateUpdateDeleteResources(resource));
   }

   public Task<IAuthorizationResult> CanDelete(IAuthorizationResource resource)
   {
      return Task.FromResult(CanCreateUpdateDeleteResources(resource));
   }

   public async Task<IAuthorizationResult> CanApplyClaim(IAuthorizationResource container, ClaimDto claim)
   {
      // Checked before any permission work, so a null claim throws rather than reaching the policy
      // comparison.
      if (claim == null)
      {
         throw new ArgumentNullException("claim");
      }

      // A user with Admin access can perform all operations, but they may also have Claim
      // based rules defined in their users claims too. So check Admin first, before rules.
      var userClaims = httpContextAccessor.HttpContext.User.Claims;
      if (permissionService.HasPermission(userClaims, new[] { Permission.All }))
      {
         return AuthorizationResult.Success;
      }

      // Check to see if it is an access granting claim
      var accessPolicy = await provideClaimsToPermissionsPolicy.GetAccessPolicyDefinition();
      // Type and value are compared with ordinal, case-sensitive string equality. The flag is true
      // when no policy claim matches, so claims absent from the policy succeed and claims listed
      // in it fall through to the failure below.
      var isAccessGranting = accessPolicy.PolicyClaims.FirstOrDefault(
         x => x.Type == claim.Type && x.Value == claim.Value) == null;

      if (isAccessGranting)
      {
         return AuthorizationResult.Success;
      }

      // Access granting claims may only be applied by an Admin
      return AuthorizationResult.Failed("User does not have the correct permissions");
   }
}
