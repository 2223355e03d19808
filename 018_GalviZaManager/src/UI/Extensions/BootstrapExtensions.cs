using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.UI.Extensions;

public static class BootstrapExtensions
{
    /// <summary>
    /// Seeds the manager database through the platform's bootstrap (the console's client and
    /// scopes, its settings and administrator role); each of its steps skips itself when
    /// DisableBootstrap is set.
    /// </summary>
    public static async Task RunBootstrapperIfConfigured(this IAdminUIConfiguration configuration, IServiceProvider serviceProvider)
    {
        using var bootstrap = serviceProvider.GetRequiredService<IBootstrap>();
        await bootstrap.Initialize();
    }
}
