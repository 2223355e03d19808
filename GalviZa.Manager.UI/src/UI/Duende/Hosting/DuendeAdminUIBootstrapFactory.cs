using System;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.Hosting;
using Microsoft.AspNetCore.Identity;


namespace GalviZa.Manager.UI.Duende.Hosting;


/// <summary>
/// Factory responsible for producing <see cref="IAdminUiBootstrap"/> values required during hosting.
/// </summary>
/// <remarks>
/// The Duende implementation of this factory constructs a Duende-specific bootstrap instance using
/// the supplied configuration database context, admin UI configuration and lookup normalizer.
/// </remarks>
public class DuendeAdminUIBootstrapFactory : IAdminUIBootstrapFactory
{
	/// <summary>
	/// These three fields are fixed at construction and passed unchanged to every bootstrap that
	/// Create returns. Create builds a new bootstrap on each read.
	/// </summary>
	private readonly IAdminUIConfiguration adminUiConfiguration;
	/// <summary>
	/// The normalizer is passed through unchanged, so each bootstrap normalizes user and role names
	/// with this same instance.
	/// </summary>
	private readonly ILookupNormalizer normalizer;
    /// <summary>
    /// Every bootstrap from this factory shares this one context instance, so they all see the same
    /// tracked state and the same context lifetime.
    /// </summary>
    private readonly DuendeAllConfigurationDbContext allConfigurationDbContext;

    /// <summary>
    /// Initializes a new instance of <see cref="DuendeAdminUIBootstrapFactory"/>.
    /// </summary>
    /// <param name="adminUiConfiguration">The Admin UI configuration provided by the hosting application.</param>
    /// <param name="normalizer">Lookup normalizer used for identity normalization.</param>
    /// <param name="allConfigurationDbContext">The configuration database context.</param>
    /// <exception cref="ArgumentNullException">Thrown if any parameter is <c>null</c>.</exception>
    public DuendeAdminUIBootstrapFactory(
        IAdminUIConfiguration adminUiConfiguration,
        ILookupNormalizer normalizer,
        DuendeAllConfigurationDbContext allConfigurationDbContext)
    {
        // Rejecting null here makes a missing registration fail when the factory is resolved,
        // rather than later when Create is read during startup.
        this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
    }

    /// <summary>
    /// Create a new <see cref="IAdminUiBootstrap"/> instance.
    /// </summary>
    /// <returns>A <see cref="DuendeAdminUiBootstrap"/> instance configured with the supplied database context, normalizer and admin configuration.</returns>
    public IAdminUiBootstrap Create => new BusinessLogic.Bootstrap.IdentityServerDuende.DuendeAdminUiBootstrap(allConfigurationDbContext, normalizer, adminUiConfiguration);
}
