using Cydetra.Enforcer.PEP;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.UI.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GalviZa.Manager.UI.Extensions.DependencyInjection;

/// <summary>
/// Registers the permission checks and the internal controllers that the UI controllers of users,
/// roles, claim types and audit hand their work to, and the clock that the licence info, clients and
/// protected resources controllers take. It runs before ConfigurePlatformServices, whose starter mode
/// decorator wraps the permission handler registered here.
/// </summary>
internal static class InternalControllerServiceCollectionExtensions
{
    internal static IServiceCollection AddInternalControllers(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        services.AddHttpContextAccessor();
        services.TryAddSingleton(TimeProvider.System);

        // The feature flag picks the permission source, as the MCP tool filter does: Enforcer
        // policy evaluation or the claims-to-permissions mapping. AddAdminUI wraps it, after the
        // starter mode decorator, in the authentication and admin scope checks.
        services.AddScoped<IAuthorizationHandler>(sp => configuration.FeatureFlagOptions.EnableEnforcerAuthorization
            ? new EnforcerAuthorizationHandler(sp.GetRequiredService<IPolicyEnforcementPoint>())
            : ActivatorUtilities.CreateInstance<ClaimAuthorizationHandler>(sp));

        services.AddScoped<IClaimTypesInternalController, GalviZa.Manager.Controllers.ClaimTypesController>();
        services.AddScoped<IRolesInternalController, RolesInternalController>();
        services.AddScoped<IUsersInternalController, UsersInternalController>();
        services.AddScoped<IAuditInternalController, AuditInternalController>();
        return services;
    }

    /// <summary>
    /// Registers an internal controller that reads the request's model state: it is made in the
    /// controller context of the UI controller's action that hands it the request (none outside an
    /// MVC action, e.g. for the MCP tools).
    /// </summary>
    internal static IServiceCollection AddInternalController<TService, TController>(this IServiceCollection services)
        where TService : class where TController : ControllerBase, TService
    {
        services.TryAddSingleton<IActionContextAccessor, ActionContextAccessor>();
        return services.AddScoped<TService>(sp =>
        {
            var controller = ActivatorUtilities.CreateInstance<TController>(sp);
            if (sp.GetRequiredService<IActionContextAccessor>().ActionContext is { } actionContext)
            {
                controller.ControllerContext = new ControllerContext(actionContext);
            }
            return controller;
        });
    }
}
