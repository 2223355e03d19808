using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.Api.Hosting;
using GalviZa.Manager.Hosting;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;
using System;

namespace GalviZa.Manager.UI.Duende.Hosting;

/// <summary>
/// Builds the setup helper that seeds login configuration against the Duende configuration store,
/// handing the same injected dependencies to every instance.
/// </summary>
public class DuendeOpenIdConnectBootstrapFactory : IOpenIdConnectBootstrapFactory
{
    private readonly ISSOStoreFactory storeFactory;
    private readonly DuendeAllConfigurationDbContext allConfigurationDbContext;
    private readonly ILookupNormalizer normalizer;
    private readonly IAdminUIConfiguration adminUIConfiguration;

    public DuendeOpenIdConnectBootstrapFactory(ISSOStoreFactory storeFactory, DuendeAllConfigurationDbContext allConfigurationDbContext, ILookupNormalizer normalizer, IAdminUIConfiguration adminUIConfiguration)
    {
        // Null checks run at construction so a missing registration fails when the factory is
        // resolved, not later when Create is first read.
        this.storeFactory = storeFactory ?? throw new ArgumentNullException(nameof(storeFactory));
        this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));
    }

    /// <summary>
    /// Each read of this property builds a new bootstrap object, but all of them share the one
    /// injected DbContext and store factory. It is GalviZa.Manager.BusinessLogic's bootstrap, the
    /// fullest copy: it also seeds the standard claim types.
    /// </summary>
    public IOpenIdConnectBootstrap Create => new DuendeOpenIdConnectBootstrap(storeFactory, allConfigurationDbContext, normalizer, adminUIConfiguration);
}
