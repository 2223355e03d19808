using GalviZa.Manager.BusinessLogic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.UI.Extensions;

public static class BootstrapExtensions
{
    /// <summary>
    /// Seeds the manager database through the platform's bootstrap (the console's client, scopes,
    /// MCP and webhook resources, its settings), then the identity store's bootstrap (the
    /// administrator role and, while no user exists, the bootstrap user) unless DisableBootstrap
    /// is set.
    /// </summary>
    public static async Task RunBootstrapperIfConfigured(this IAdminUIConfiguration configuration, IServiceProvider serviceProvider)
    {
        using (var bootstrap = serviceProvider.GetRequiredService<IBootstrap>())
        {
            await bootstrap.Initialize();
        }

        if (configuration.DisableBootstrap)
        {
            return;
        }

        // The bootstrap above disposes the scope's contexts, so the identity store's part runs in
        // a scope of its own.
        using var scope = serviceProvider.CreateScope();
        var bootstrapConfiguration = await scope.ServiceProvider.GetRequiredService<IBootstrapConfigurationStore>().GetBootstrapConfiguration();
        var identityBootstrap = scope.ServiceProvider.GetRequiredService<IIdentityBootstrap>();
        identityBootstrap.GetConfig = () => bootstrapConfiguration;
        await identityBootstrap.Initialize();
    }
}
