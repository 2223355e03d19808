/*
 * Runs one-time startup work as the host starts: StartAsync opens a DI scope, resolves the admin
 * UI configuration from it, validates it, then awaits the configured bootstrapper with that
 * scope's provider. Stopping does nothing.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace GalviZa.Manager.UI.Extensions;

public class BootstrapHostService : IHostedService
{
    private readonly IServiceScopeFactory serviceScopeFactory;

    public BootstrapHostService(IServiceScopeFactory serviceScopeFactory)
    {
        this.serviceScopeFactory = serviceScopeFactory;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // The scope is disposed only after the bootstrapper's task completes, so any scoped
        // services it resolves stay alive for the whole run.
        using var serviceScope = serviceScopeFactory.CreateScope();
        var config = serviceScope.ServiceProvider.GetService<IAdminUIConfiguration>();
        config.Validate();
        await config.RunBootstrapperIfConfigured(serviceScope.ServiceProvider);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
