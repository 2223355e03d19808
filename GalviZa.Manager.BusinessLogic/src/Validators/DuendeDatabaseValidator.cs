/*
 * Builds the database context that the Duende database validator works on. The constructor wraps a
 * DuendeAllConfigurationDbContext, made from the supplied options and the factory's configuration
 * store options, in a DbContextWrapper. It stores the wrapper in the inherited context field, so
 * the base validator runs against that wrapped context.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using GalviZa.Manager.BusinessLogic.Wrappers;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Validators;

/// <summary>
/// Database validator for Duende.
/// </summary>
/// <seealso cref="BaseDatabaseValidator"/>
/// <seealso cref="IBaseDatabaseValidator"/>
public class DuendeDatabaseValidator : BaseDatabaseValidator
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="contextOptions">The configuration context options.</param>
    /// <param name="storeOptionsFactory">The store options factory.</param>
    public DuendeDatabaseValidator(DbContextOptions<DuendeExtendedConfigurationDbContext> contextOptions, IStoreOptionsFactory<global::Duende.IdentityServer.EntityFramework.Options.OperationalStoreOptions, global::Duende.IdentityServer.EntityFramework.Options.ConfigurationStoreOptions> storeOptionsFactory)
    {
        // Both arguments are checked before any context is built, so a null argument never yields
        // a partly built validator.
        ArgumentNullException.ThrowIfNull(contextOptions, nameof(contextOptions));
        ArgumentNullException.ThrowIfNull(storeOptionsFactory, nameof(storeOptionsFactory));
      
        // Only configuration store options are requested from the factory. The options typed for
        // DuendeExtendedConfigurationDbContext are passed to DuendeAllConfigurationDbContext as
        // they are.
        context = new DbContextWrapper(new DuendeAllConfigurationDbContext(contextOptions, storeOptionsFactory.CreateConfigurationStoreOptions()));
    }
}
