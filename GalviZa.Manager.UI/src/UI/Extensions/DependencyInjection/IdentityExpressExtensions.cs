/*
 * Registers the services of the management application on an IServiceCollection for the Duende
 * IdentityServer build. ConfigurePlatformServices is the entry point: in a fixed order it adds
 * authorization, MVC formatters, database contexts, version-specific services, settings stores, a
 * hosted bootstrap service, optional features and core services, then the internal controllers.
 * Every Entity Framework context is configured through
 * ConfigureDbContext.ConfigureDbContextConnection with the configured provider and a callback that
 * picks a connection from IDuendeDbConnectionFactory. ConfigureMigrationServices is called on its
 * own and registers the console runners for migration, schema check and connection test.
 */
using Microsoft.EntityFrameworkCore;
using Duende.IdentityServer.EntityFramework.DbContexts;
using Duende.IdentityServer.EntityFramework.Options;
using Duende.IdentityServer.Stores.Serialization;
using Cydetra.Enforcer.AspNetCore;
using Cydetra.Saml.IdentityProvider.Storage.EntityFramework.DbContexts;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Configuration.Database;
using GalviZa.Manager.BusinessLogic.Duende.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;
using GalviZa.Manager.BusinessLogic.Features.StarterMode;
using GalviZa.Manager.BusinessLogic.Formatters;
using GalviZa.Manager.BusinessLogic.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Stores;
using GalviZa.Manager.BusinessLogic.Interfaces.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.BusinessLogic.Logic.Shared;
using GalviZa.Manager.BusinessLogic.Logic.Validators;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using GalviZa.Manager.BusinessLogic.Repository;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Services.SharedClientService;
using GalviZa.Manager.BusinessLogic.Stores;
using GalviZa.Manager.BusinessLogic.Validators;
using GalviZa.Manager.BusinessLogic.Wrappers;
using GalviZa.Manager.Formatters;
using GalviZa.Manager.Hosting;
using GalviZa.Manager.Api.Mappers;
using GalviZa.Manager.Mappers;
using GalviZa.Manager.Models;
using GalviZa.Manager.Models.SAML;
using GalviZa.Manager.MigrationRunner;
using GalviZa.Manager.UI.Builder;
using GalviZa.Manager.UI.CLI;
using GalviZa.Manager.UI.Configurations.Migrations;
using GalviZa.Manager.UI.Controllers.Internal;
using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;
using GalviZa.Manager.UI.Hosting.IdentityServerDuende;
using GalviZa.Manager.UI.IdentityServer.Authorization;
using GalviZa.Manager.UI.IdentityServer.CLI;
using GalviZa.Manager.UI.Duende.Configuration;
using GalviZa.Manager.UI.IdentityServer.Configuration.Migrations;
using GalviZa.Manager.UI.Duende.Controllers.Internal;
using GalviZa.Manager.UI.IdentityServer.DatabaseTools.MigrationRunner;
using GalviZa.Manager.UI.Duende.DatabaseTools.MigrationRunner;
using GalviZa.Manager.UI.IdentityServer.DatabaseTools.SchemaCheck;
using GalviZa.Manager.UI.Duende.DatabaseTools.TestConnection;
using GalviZa.Manager.UI.Duende.Hosting;
using GalviZa.Manager.UI.Duende.Services.Auditing;
using GalviZa.Manager.UI.Services.Auditing;
using Microsoft.Extensions.DependencyInjection;
using System;
using AdminUI.Features.DynamicAuthentication;

namespace GalviZa.Manager.UI.Extensions.DependencyInjection;

public static class IdentityExpressExtensions
{
    /// <summary>
    /// Runs the registration groups in order and returns the same collection so calls can be
    /// chained. AddAuthorization comes first, so its decoration applies to IAuthorizationHandler
    /// registrations already present at that point.
    /// </summary>
    internal static IServiceCollection ConfigurePlatformServices(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        services.AddAuthorization();
        services.AddMvcAndFormatters();

        services.AddDatabaseRelatedServices(configuration);
        services.AddVersionSpecificServices(configuration);

        services.AddSettingsStores();
        // The host starts hosted services when the application starts, so BootstrapHostService
        // runs without any request reaching it.
        services.AddHostedService<BootstrapHostService>();

        // Feature registration reads configuration, so the set of dynamic authentication services
        // it adds depends on the feature flag at startup.
        services.AddExtraFeatures(configuration);
        services.AddExtendedIdentityExpressServices();

        // Each internal controller is resolved by its interface; those added with AddScoped get
        // one instance per request scope.
        services.AddInternalController<IClientsInternalController, ClientsInternalController>();
        services.AddScoped<IExportInternalController, ExportInternalController>();
        services.AddInternalController<IIdentityResourcesInternalController, IdentityResourcesInternalController>();
        services.AddScoped<IImportInternalController, ImportInternalController>();
        services.AddInternalController<IProtectedResourcesInternalController, ProtectedResourcesInternalController>();
        services.AddScoped<IScopesInternalController, ScopesInternalController>();
        services.AddScoped<IServerSideSessionInternalController, ServerSideSessionInternalController>();
        services.AddScoped<IWsFedRelyingPartyInternalController, WsFedRelyingPartyInternalController>();
        return services;
    }

    internal static IServiceCollection AddAuthorization(this IServiceCollection services)
    {
        // Decorate wraps the existing IAuthorizationHandler registration with
        // DuendeStarterModeAuthorizationHandler, so consumers receive the wrapper instead of the
        // inner handler.
        services.Decorate<IAuthorizationHandler, DuendeStarterModeAuthorizationHandler>();
        return services;
    }

    internal static IServiceCollection AddMvcAndFormatters(this IServiceCollection services)
    {
        // MVC picks the first input formatter that can read a request, so order in the formatter
        // lists decides which one handles a body.
        services.AddMvc((options) =>
        {
            // Common MVC options are applied first; every Insert(0, ...) below then goes ahead of
            // whatever they added.
            Microsoft.Extensions.DependencyInjection.IdentityExpressExtensions.AddCommonMvc(options);
            // Because each insert goes to index 0, the final order is reversed.
            // CompleteImportJsonFileInputFormatter ends up first, then
            // ValidateImportJsonFileInputFormatter, the WsFed and SAML formatters, ClientDto, and
            // CreateClientDto last among these custom ones.
            options.InputFormatters.Insert(0, new JsonInputFormatter<CreateClientDto>("application/json"));
            options.InputFormatters.Insert(0, new JsonInputFormatter<ClientDto>("application/json"));
            // The SAML and WsFed formatters match vendor media types, so only requests sent with
            // those exact content types reach them.
            options.InputFormatters.Insert(0, new JsonInputFormatter<SamlCreateClientDto>("application/vnd.adminui.new-saml-client-v1+json"));
            options.InputFormatters.Insert(0, new JsonInputFormatter<WsFedCreateClientDto>("application/vnd.adminui.new-wsfed-client-v1+json"));
            options.InputFormatters.Insert(0, new JsonInputFormatter<WsFedRelyingPartyDto>("application/vnd.adminui.wsfed-relying-party-v1+json"));
            options.InputFormatters.Insert(0, new ValidateImportJsonFileInputFormatter());
            options.InputFormatters.Insert(0, new CompleteImportJsonFileInputFormatter());
            // Inserted at index 0, the export formatter is offered a result before any output
            // formatter added by the common options.
            options.OutputFormatters.Insert(0, new ExportJsonFileOutputFormatter());
            // Added last: it writes only text/csv (the audit routes), so a string or a result
            // whose route names no content type still goes to the formatters before it.
            options.OutputFormatters.Add(new AuditCsvOutputFormatter());
        }
        ).AddJsonOptions((options) =>
        {
            // Shared JSON serializer settings, applied to the System.Text.Json options that MVC
            // uses.
            Microsoft.Extensions.DependencyInjection.IdentityExpressExtensions.AddCommonJsonOptions(options);
        });
        return services;
    }

    /// <summary>
    /// Sets up connection factories, store options and every Entity Framework context used by the
    /// configuration, grant, dynamic authentication and extended stores.
    /// </summary>
    internal static IServiceCollection AddDatabaseRelatedServices(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        services.AddSingleton<IAssemblyNameProvider, DuendeAssemblyNameProvider>();
        services.AddSingleton<IDuendeDbConnectionFactory, GalviZa.Manager.UI.Extensions.DatabaseConnectionFromConfigFactory>();
        // Forwards the base interface to the IDuendeDbConnectionFactory singleton, so both resolve
        // to the same instance. GetService returns null when that type is absent, and the null is
        // turned into MissingDependencyException.
        services.AddSingleton<IBaseDatabaseConnectionFactory>(x => x.GetService<IDuendeDbConnectionFactory>() ?? throw new MissingDependencyException());
        services.AddSingleton<ICliHelperPath, DuendeCliHelperPath>();

        // Provider-specific contexts are registered before the shared contexts below.
        services.AddSupportedDatabaseProviders(configuration);

        // Builder for contexts kept on the IdentityServer connection. The callback only produces a
        // connection when the factory passed in is an IDuendeDbConnectionFactory.
        Action<IServiceProvider, DbContextOptionsBuilder> storeOptionBuilder = ConfigureDbContext.ConfigureDbContextConnection(
            configuration.DbProvider,
            factory =>
            {
                if (factory is IDuendeDbConnectionFactory connFactory)
                {
                    // Asks for the IdentityServer connection with false as its argument, the same
                    // call made by the SAML and WsFed builders.
                    return connFactory.CreateIdentityServerConnection(false);
                }

                // A factory of any other type yields no connection from this callback.
                return null;
            });

        // Operational contexts, the grant data, get the operational connection instead of the
        // IdentityServer one.
        Action<IServiceProvider, DbContextOptionsBuilder> operationalBuilder = ConfigureDbContext.ConfigureDbContextConnection(
            configuration.DbProvider,
            factory =>
            {
                if (factory is IDuendeDbConnectionFactory connFactory)
                {
                    // Same test as the builder above; only the factory method called differs.
                    return connFactory.CreateOperationalConnection(false);
                }

                return null;
            });

        // A single DuendeStoreOptionsFactory is built now from configuration and shared by three
        // registrations.
        var storeOptionFactory = new DuendeStoreOptionsFactory(configuration);
        // The factory itself is registered under its interface, so later code can ask it for store
        // options too.
        services.AddSingleton<IStoreOptionsFactory<OperationalStoreOptions, ConfigurationStoreOptions>>(storeOptionFactory);
        // Both options objects are created here, at registration time, and the same instances are
        // handed out for the application's lifetime.
        services.AddSingleton(storeOptionFactory.CreateOperationalStoreOptions());
        services.AddSingleton(storeOptionFactory.CreateConfigurationStoreOptions());

        // These contexts share the IdentityServer connection builder. PersistedGrantDbContext uses
        // the operational one. CydetraDynamicAuthDbContext is on the IdentityServer connection, where
        // -migrate CydetraDynamicAuth creates its table.
        services.AddDbContext<DuendeAllConfigurationDbContext>(storeOptionBuilder);
        services.AddDbContext<ConfigurationDbContext>(storeOptionBuilder);
        services.AddDbContext<PersistedGrantDbContext>(operationalBuilder);
        services.AddDbContext<CydetraDynamicAuthDbContext>(storeOptionBuilder);

        // AddDbContext registers contexts as scoped, so the wrapper and anything else in the same
        // scope share one DuendeAllConfigurationDbContext.
        services.AddScoped<IDbContextWrapper>(x => new DbContextWrapper(x.GetService<DuendeAllConfigurationDbContext>()));

        services.AddDbContext<DuendeExtendedConfigurationDbContext>(storeOptionBuilder);
        // The repository is generic over its context type; here it is closed over
        // DuendeExtendedConfigurationDbContext, so it works on that context.
        services.AddScoped<IAdminUIConfigurationRepository, AdminUIConfigurationRepository<DuendeExtendedConfigurationDbContext>>();

        return services;
    }

    /// <summary>
    /// Registers configuration, extended, operational and WsFederation contexts for SQL Server,
    /// SQLite, MySQL and PostgreSQL, sixteen in all, whatever DbProvider is set. No options action
    /// is passed, so each context must set up its own provider.
    /// </summary>
    private static void AddSupportedDatabaseProviders(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        services.AddDbContext<DuendeSqlServerConfigurationDbContext>();
        services.AddDbContext<DuendeSqlServerExtendedConfigurationDbContext>();
        services.AddDbContext<DuendeSqlServerOperationalDbContext>();
        services.AddDbContext<SqlServerWsFederationConfigurationDbContext>();

        services.AddDbContext<DuendeSqliteConfigurationDbContext>();
        services.AddDbContext<DuendeSqliteExtendedConfigurationDbContext>();
        services.AddDbContext<DuendeSqliteOperationalDbContext>();
        services.AddDbContext<SqliteWsFederationConfigurationDbContext>();

        services.AddDbContext<DuendeMySqlConfigurationDbContext>();
        services.AddDbContext<DuendeMySqlExtendedConfigurationDbContext>();
        services.AddDbContext<DuendeMySqlOperationalDbContext>();
        services.AddDbContext<MySqlWsFederationConfigurationDbContext>();

        services.AddDbContext<DuendePostgreSqlConfigurationDbContext>();
        services.AddDbContext<DuendePostgreSqlExtendedConfigurationDbContext>();
        services.AddDbContext<DuendePostgreSqlOperationalDbContext>();
        services.AddDbContext<PostgreSqlWsFederationConfigurationDbContext>();
    }

    /// <summary>
    /// Binds the Duende-specific implementations of mapping, import transaction, grant,
    /// unit-of-work, bootstrap and database validation interfaces.
    /// </summary>
    internal static IServiceCollection AddVersionSpecificServices(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        // The import configuration mapper is a singleton, shared across scopes, unlike the scoped
        // services that follow.
        services.AddSingleton<IImportConfigurationMapper, ImportConfigurationMapper>();

        services.AddScoped<IExportClientMapper, DuendeExportMapper>();
        services.AddScoped<IImportTransactionUnitOfWorkFactory, DuendeImportTransactionManagerFactory>();
        // PersistentGrantSerializer is the Duende serializer for the stored data of persisted
        // grants.
        services.AddScoped<IPersistentGrantSerializer, PersistentGrantSerializer>();
        services.AddScoped<IUnitOfWorkFactory, DuendeIdentityServerUnitOfWorkFactory>();
        services.AddScoped<IPersistedGrantMappers, DuendePersistedGrantMapper>();
        services.AddScoped<IExportClientMapper, DuendeExportMapper>();
        services.AddScoped<IMapper<NewGenericWizardClient, Client>, DuendeGenericClientMapper>();
        services.AddScoped<IBootstrapConfigurationStore, BootstrapConfigurationStore>();
        services.AddScoped<IIdentityBootstrap, IdentityBootstrap>();
        // These three bootstrap types are named by namespace because the same names appear in more
        // than one imported namespace.
        services.AddScoped<GalviZa.Manager.Api.Hosting.IOpenIdConnectBootstrapFactory, DuendeOpenIdConnectBootstrapFactory>();
        services.AddScoped<IAdminUIBootstrapFactory, GalviZa.Manager.UI.Duende.Hosting.DuendeAdminUIBootstrapFactory>();
        services.AddScoped<IBootstrap, GalviZa.Manager.Api.Hosting.DuendeBootstrap>();
        // DuendeDatabaseValidator is the IDatabaseValidator implementation registered here.
        services.AddScoped<IDatabaseValidator, DuendeDatabaseValidator>();
        return services;
    }

    /// <summary>
    /// Registers stores for access policy, starter mode consent and webhook settings.
    /// </summary>
    internal static IServiceCollection AddSettingsStores(this IServiceCollection services)
    {
        // For AccessPolicyDefinition this closed registration wins over the open generic one
        // below; any other T falls to the open generic JsonSerializer.
        services.AddScoped<ISerializer<AccessPolicyDefinition>, GalviZa.Manager.Api.Policy.JsonSerializer<AccessPolicyDefinition>>();
        // the webhook and bootstrap configuration stores read theirs the same way
        services.AddScoped(typeof(ISerializer<>), typeof(GalviZa.Manager.Api.Policy.JsonSerializer<>));
        // The concrete store is registered once, and both policy interfaces below are served from
        // that registration instead of having their own implementations.
        services.AddTransient<DuendeAccessPolicyStore>();
        services.AddTransient<IProvideClaimsToPermissionsPolicy>((p) => p.TryGetService<DuendeAccessPolicyStore>());
        services.AddTransient<IAccessPolicyStore>((p) => p.TryGetService<DuendeAccessPolicyStore>());
        // Consent for starter mode is kept through a persisted store.
        services.AddScoped<IStarterModeConsentStore, StarterModeConsentPersistedStore>();
        services.AddScoped<IWebhookStore, WebhookStore>();
        return services;
    }

    /// <summary>
    /// Optional features: dynamic authentication, auditing, SAML, WS-Federation and client import
    /// and export.
    /// </summary>
    internal static IServiceCollection AddExtraFeatures(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        services.AddDuendeDynamicAuthentication(configuration);
        services.AddAuditing(configuration);
        services.AddSaml2P(configuration);
        services.AddWsFed(configuration);
        services.AddClientImportExport();

        return services;
    }

    /// <summary>
    /// Core services for clients, resources, scopes, grants, sessions and keys, all scoped to the
    /// request.
    /// </summary>
    internal static IServiceCollection AddExtendedIdentityExpressServices(this IServiceCollection services)
    {
        services.AddScoped<IClientQuotaService, DuendeClientQuotaService>();
        // Validators are resolved by entity type through IValidator<T>, one per client, API
        // resource and identity resource.
        services.AddScoped<IValidator<Client>, ClientValidator>();
        services.AddScoped<IValidator<ApiResource>, ApiResourceValidator>();
        services.AddScoped<IValidator<IdentityResource>, IdentityResourceValidator>();
        services.AddScoped<IGrantService, DuendeGrantService>();
        services.AddScoped<IServerSideSessionService, ServerSideSessionService>();
        services.AddScoped<IClientServiceFactory, ClientServiceFactory>();
        services.AddScoped<IApiResourceService, ApiResourceService>();
        services.AddScoped<IScopesService, ScopesService>();
        services.AddScoped<IIdentityResourceService, IdentityResourceService>();
        services.AddScoped<ISharedClientService, DuendeSharedClientService>();
        services.AddScoped<ISerializedKeyService, SerializedKeyService>();
        services.AddScoped<IResourceNameValidatorFactory, ResourceNameValidatorFactory>();

        return services;
    }

    private static IServiceCollection AddDuendeDynamicAuthentication(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        // Registration happens only when the flag is DynamicAuthFlag.Duende or DynamicAuthFlag.Cydetra.
        // With any other value these services are absent, and GetRequiredService for them fails.
        if (configuration.FeatureFlagOptions.EnableDynamicAuthentication == DynamicAuthFlag.Duende)
        {
            // Duende flag: identity providers are Duende IdentityProvider entities, handled by the
            // Duende service, mapper and store.
            services.AddScoped<GalviZa.Manager.UI.Controllers.Internal.IDynamicAuthenticationInternalController, GalviZa.Manager.UI.Controllers.Internal.DynamicAuthenticationInternalController>();
            services.AddScoped<IDynamicAuthenticationService, DuendeDynamicAuthenticationService>();
            services.AddScoped<IDynamicAuthServiceMapper<global::Duende.IdentityServer.EntityFramework.Entities.IdentityProvider>, DuendeDynamicAuthServiceMapper>();
            // The mapper is registered twice, under the generic and the non-generic interface. As
            // separate scoped registrations, resolving both in one scope gives two instances.
            services.AddScoped<IDynamicAuthServiceMapper, DuendeDynamicAuthServiceMapper>();
            services.AddScoped<IDynamicAuthStore, DuendeDynamicAuthStore>();
            services.AddScoped<IDynamicAuthUrlValidator, DynamicAuthUrlValidator>();
        }
        else if (configuration.FeatureFlagOptions.EnableDynamicAuthentication == DynamicAuthFlag.Cydetra)
        {
            // The providers in CydetraDynamicAuthDbContext, through the Cydetra store.
            services.AddScoped<GalviZa.Manager.UI.Controllers.Internal.IDynamicAuthenticationInternalController, GalviZa.Manager.UI.Controllers.Internal.DynamicAuthenticationInternalController>();
            // The Cydetra branch uses DynamicAuthenticationService and registers the mapper only
            // under the generic interface, closed over CydetraIdentityProviderEntity.
            services.AddScoped<IDynamicAuthenticationService, DynamicAuthenticationService>();
            services.AddScoped<IDynamicAuthServiceMapper<GalviZa.Manager.BusinessLogic.Entities.CydetraIdentityProviderEntity>, CydetraDynamicAuthServiceMapper>();
            services.AddScoped<IDynamicAuthStore, CydetraDynamicAuthStore>();
            // The repository for Cydetra identity providers is registered only in this branch.
            services.AddScoped<GalviZa.Manager.BusinessLogic.Interfaces.ICydetraIdentityProvidersRepository, GalviZa.Manager.BusinessLogic.Repository.CydetraIdentityProvidersRepository>();
            services.AddScoped<IDynamicAuthUrlValidator, DynamicAuthUrlValidator>();
        }

        return services;
    }

    /// <summary>
    /// Registers the services for exporting and importing clients, resources and claim types,
    /// together with their audit recorders.
    /// </summary>
    private static IServiceCollection AddClientImportExport(this IServiceCollection services)
    {
        services.AddScoped<IRecordExportAuditEventsService, RecordExportAuditEventsService>();

        services.AddScoped<IClientExportService, ClientExportService>();

        services.AddScoped<IIdentityResourceExportService, IdentityResourceExportService>();
        services.AddScoped<IProtectedResourceExportService, ProtectedResourceExportService>();
        services.AddScoped<IResourcesExportService, ResourcesExportService>();
        services.AddScoped<IClaimTypesExportService, ClaimTypeExportService>();

        // ExportService is registered as its concrete type, and both interfaces below forward to
        // it, so within one scope IExportService and IFullExportService resolve to the same
        // object.
        services.AddScoped<ExportService>();
        services.AddScoped<IExportService>(x => x.GetRequiredService<ExportService>());
        services.AddScoped<IFullExportService>(x => x.GetRequiredService<ExportService>());

        // Client Import Services
        services.AddScoped<IImportClientMapper, ImportClientMapper>();
        // Filtering, validation per entity kind and batch creation are resolved separately, so
        // each can be replaced on its own.
        services.AddScoped<IImportFilter, ImportFilter>();
        services.AddScoped<IClientImportValidator, ClientImportValidator>();
        services.AddScoped<IProtectedResourceImportValidator, ProtectedResourceImportValidator>();
        services.AddScoped<IIdentityResourceImportValidator, IdentityResourceImportValidator>();
        services.AddScoped<IClaimTypeImportValidator, ClaimTypeImportValidator>();

        // ImportService is the IImportService implementation registered here.
        services.AddScoped<IImportService, ImportService>();
        services.AddScoped<IImportBatchCreator, ImportBatchCreator>();
        // Named by namespace so this resolves to the import ImportValidator.
        services.AddScoped<IImportValidator, GalviZa.Manager.BusinessLogic.Logic.Services.Import.ImportValidator>();

        services.AddScoped<IClientImportValidator, ClientImportValidator>();
        services.AddScoped<IIdentityResourceImportValidator, IdentityResourceImportValidator>();
        services.AddScoped<IProtectedResourceImportValidator, ProtectedResourceImportValidator>();
        services.AddScoped<IClaimTypeImportValidator, ClaimTypeImportValidator>();

        // Import audit events get their own recorder, apart from the export one registered above.
        services.AddScoped<IRecordImportAuditEventsService, RecordImportAuditEventsService>();
        return services;
    }

    /// <summary>
    /// Puts the SAML service provider configuration on the IdentityServer connection, using the
    /// same callback as the store builder.
    /// </summary>
    private static IServiceCollection AddSaml2P(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        Action<IServiceProvider, DbContextOptionsBuilder> optionBuilder = ConfigureDbContext.ConfigureDbContextConnection(
            configuration.DbProvider,
            factory =>
            {
                if (factory is IDuendeDbConnectionFactory connFactory)
                {
                    return connFactory.CreateIdentityServerConnection(false);
                }
                return null;
            });

        // SamlConfigurationDbContext is registered with the option builder, so its connection
        // comes from the IdentityServer side.
        services.AddDbContext<SamlConfigurationDbContext>(optionBuilder);

        services.AddTransient<IAuditSamlServiceProviderConfiguration, AuditSamlServiceProviderConfiguration>();
        // SamlServiceProviderService is registered first so the decoration on the next line has a
        // registration to wrap.
        services.AddTransient<IConfigureSamlServiceProvider, SamlServiceProviderService>();
        // Resolving IConfigureSamlServiceProvider now returns the logging wrapper around
        // SamlServiceProviderService.
        services.Decorate<IConfigureSamlServiceProvider, LoggingSamlServiceProviderService<SamlServiceProviderService>>();

        return services;
    }

    /// <summary>
    /// WS-Federation relying parties are stored through a context on the IdentityServer connection.
    /// </summary>
    private static IServiceCollection AddWsFed(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        Action<IServiceProvider, DbContextOptionsBuilder> optionBuilder = ConfigureDbContext.ConfigureDbContextConnection(
            configuration.DbProvider,
            factory =>
            {
                if (factory is IDuendeDbConnectionFactory connFactory)
                {
                    return connFactory.CreateIdentityServerConnection(false);
                }
                return null;
            });

        // Fully qualified to pick the Cydetra WsFederationConfigurationDbContext among the
        // imported namespaces.
        services.AddDbContext<Cydetra.WsFederation.EntityFramework.DbContexts.WsFederationConfigurationDbContext>(optionBuilder);

        services.AddScoped<IAuditWsFedRelyingParty, AuditWsFedRelyingParty>();
        // RelyingPartyService and its auditor are scoped, so they share the scoped context within
        // a request.
        services.AddScoped<IRelyingPartyService, RelyingPartyService>();

        return services;
    }

    /// <summary>
    /// Returns nothing, so unlike the methods above it cannot be chained.
    /// </summary>
    internal static void ConfigureMigrationServices(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        //General Services
        services.AddScoped<IMigrationDbContextOptionsFactory<ConfigurationDbContext>, MigrationDbContextOptionsFactory<ConfigurationDbContext>>();
        // One options factory is registered for each context that migrations run against:
        // configuration, extended configuration, persisted grants and WS-Federation.
        services.AddScoped<IMigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext>, MigrationDbContextOptionsFactory<DuendeExtendedConfigurationDbContext>>();
        services.AddScoped<IMigrationDbContextOptionsFactory<PersistedGrantDbContext>, MigrationDbContextOptionsFactory<PersistedGrantDbContext>>();
        services.AddScoped<IMigrationDbContextOptionsFactory<Cydetra.WsFederation.EntityFramework.DbContexts.WsFederationConfigurationDbContext>, MigrationDbContextOptionsFactory<Cydetra.WsFederation.EntityFramework.DbContexts.WsFederationConfigurationDbContext>>();

        services.AddScoped<IDuendeMigrationDbContextOptionsFactories, DuendeMigrationDbContextOptionsFactories>();

        // The initial-migration map is scoped, like every other registration in this method.
        services.AddScoped<IDbContextInitialMigrationStaticMap, DbContextInitialMigrationStaticMap>();

        // The web migration runner and the console runners are separate registrations, each bound
        // to its Duende implementation.
        services.AddScoped<IAdminUIMigrationRunner, DuendeAdminUIMigrationRunner>();
        services.AddScoped<IMigrationConsoleRunner, DuendeMigrationRunner>();
        services.AddScoped<ICheckSchemaConsoleRunner, DuendeCheckSchemaRunner>();
        services.AddScoped<IConsoleTestConnectionRunner, DuendeConsoleTestConnectionRunner>();
        services.AddScoped<IMigrationConsoleRunnerLogger, MigrationConsoleRunnerLogger>();
        // Migration code gets the set of contexts it works on through IProvideMigrationDbContexts,
        // bound here to DuendeMigrationDbContextStaticMap.
        services.AddScoped<IProvideMigrationDbContexts, DuendeMigrationDbContextStaticMap>();
    }
}
