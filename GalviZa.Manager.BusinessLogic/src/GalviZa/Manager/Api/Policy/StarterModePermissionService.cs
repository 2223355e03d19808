/*
 * Decorates another permission service: when the license check reports starter mode,
 * GetUserPermissions grants only the All permission with no claims, otherwise it defers to the
 * wrapped service, and the other three members forward unchanged. The license check runs on every
 * call, so a change of mode takes effect without rebuilding the decorator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Dtos;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;

namespace GalviZa.Manager.Api.Policy;

public class StarterModePermissionService : IPermissionService
{
    private readonly IPermissionService component;

    private readonly ILicenseValidationService licenseValidationService;

    public StarterModePermissionService(IPermissionService component,
        ILicenseValidationService licenseValidationService)
    {
        this.component = component ?? throw new ArgumentNullException(nameof(component));

        this.licenseValidationService =
            licenseValidationService ?? throw new ArgumentNullException(nameof(licenseValidationService));
    }

    public async Task<UserPermissions> GetUserPermissions()
    {
        // Awaited before the wrapped service is touched, so in starter mode the wrapped service's
        // GetUserPermissions is never called.
        if (await this.licenseValidationService.IsStarterMode())
        {
            return new UserPermissions(new List<Permission>() { Permission.All }, new List<ClaimDto>());
        }

        return await this.component.GetUserPermissions();
    }

    /// <summary>
    /// Claim checks ignore starter mode and rely only on the wrapped service's rules.
    /// </summary>
    public bool HasPermission(IEnumerable<System.Security.Claims.Claim> claims, Permission[] permissions) =>
        this.component.HasPermission(claims, permissions);

    public IEnumerable<Permission> MapClaimsToPermissions(IEnumerable<System.Security.Claims.Claim> claims) =>
        this.component.MapClaimsToPermissions(claims);

    public Task<IEnumerable<ClaimDto>> GetPolicyClaimsAsClaims() => this.component.GetPolicyClaimsAsClaims();
}
