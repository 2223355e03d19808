using CYDETRA.Audit.EF;
using GalviZa.Manager.Api.AccessTokenValidation;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.Auditing;
using GalviZa.Manager.BusinessLogic.Extensions;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Compliance.Services;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.IdentityServer.Compliance;
using GalviZa.Manager.BusinessLogic.IdentityServer.Compliance.Extensions;
using GalviZa.Manager.BusinessLogic.IdentityServer.Compliance.RuleSets;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.MergeUser;
using GalviZa.Manager.BusinessLogic.Logic.Services.Reports;
using GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;
using GalviZa.Manager.BusinessLogic.Services.Auditing;
using GalviZa.Manager.BusinessLogic.Services.UserService;
using GalviZa.Manager.Extensions;
using GalviZa.Manager.TokenRetrievers;
using GalviZa.Manager.UI.Builder;
using GalviZa.Manager.MigrationRunner;
using GalviZa.Manager.UI.ConfigurationExtensions;
using GalviZa.Manager.UI.Configurations.Migrations;
using GalviZa.Manager.UI.DatabaseTools.MigrationRunner;
using GalviZa.Manager.UI.DatabaseTools.SchemaCheck;
using GalviZa.Manager.UI.DatabaseTools.TestConnection;
using GalviZa.Manager.UI.Middleware;
using GalviZa.Manager.UI.Services;
using GalviZa.Shared.Middleware;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.UI.Extensions.DependencyInjection;

/// <summary>
/// Registers what the console needs whatever identity platform it manages: settings, users, roles
/// and claim types over the identity store, licensing, permissions and the authorization handlers,
/// sign-in, data protection, the migration tools and the web basics. ConfigurePlatformServices adds
/// the platform's own services after these (with the audit trail, AddAuditing below; its starter
/// mode handler decorates the handlers added here).
/// </summary>
public static class CommonServicesExtensions
{
    /// <summary>The policy scheme that picks cookie, bearer or MCP sign-in from the request.</summary>
    private const string AdminUIScheme = "AdminUI";

    internal static IServiceCollection ConfigureCommonServices(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        services.AddSingleton<IFeatureFlagService>(new FeatureFlagService(configuration));
        services.AddSingleton<IObjectPropertyComparator, ReflectionObjectPropertyComparator>();
        services.AddHttpContextAccessor();
        services.AddSingleton<IEndSessionEndpointStore, EndSessionEndpointStore>();
        services.AddSingleton<OidcSignInMiddleware>();
        services.AddSingleton<XForwardedPrefixMiddleware>();
        services.AddScoped<IDiscoveryService, DiscoveryService>();
        services.AddScoped<IHealthCheckService, HealthCheckService>();
        services.Configure<ConfigurationOptions>(options =>
        {
            options.AuthorityUrl = configuration.AuthorityUrl;
            options.UiUrl = configuration.UIUrl;
        });
        services.Configure<ForwardedHeadersOptions>(options =>
            options.ForwardedHeaders = ForwardedHeaders.XForwardedHost | ForwardedHeaders.XForwardedProto);

        services.AddIdentityServices(configuration);
        services.AddLicensing();
        services.AddAuthorizationHandlers(configuration);
        services.AddComplianceServices<DuendeClient>();
        // The identity server's clients and its rule sets (the registry's default is oauth-2.1)
        services.AddScoped<IBulkClientSource<DuendeClient>, IdentityServerBulkClientSource>();
        services.AddComplianceRuleSet<IdentityServerOAuth21RuleSetProvider>();
        services.AddComplianceRuleSet<IdentityServerFapi20RuleSetProvider>();

        services.AddMemoryCache();
        services.AddDistributedMemoryCache();
        services.AddCors();
        services.AddResponseCompression();
        services.AddHttpClient();
        services.AddControllers();
        services.AddSwaggerGen(options => options.SwaggerDoc("AdminUI", new() { Title = "AdminUI API" }));
        services.AddSpaStaticFiles(options =>
            options.RootPath = $"wwwroot{(configuration.UsingAdminUiPackage ? "/admin" : string.Empty)}");

        services.AddAuthentication(configuration);
        services.AddDataProtection(configuration);
        services.AddMigrationServices();

        return services;
    }

    /// <summary>
    /// What -migrate, -schema and -test use whatever the platform (ConfigureMigrationServices adds
    /// the platform's runners and static maps): migration options per store, the migrator and its
    /// history, the schema and connection checks and their console output.
    /// </summary>
    private static IServiceCollection AddMigrationServices(this IServiceCollection services)
    {
        services.AddScoped(typeof(IMigrationDbContextOptionsFactory<>), typeof(MigrationDbContextOptionsFactory<>));
        services.AddScoped<IDatabaseMigrator, DatabaseMigrator>();
        services.AddScoped<IMigrationHistoryInserter, MigrationHistoryInserter>();
        services.AddScoped<IAdminUIMigrationBuilder, AdminUIMigrationBuilder>();
        services.AddScoped<ISchemaChecker, SchemaChecker>();
        services.AddScoped<IEfSchemaService, DuendeEfSchemaService>();
        services.AddScoped<IDbSchemaService, DbSchemaService>();
        services.AddScoped<ISchemaCheckerConfiguration, SchemaCheckerConfiguration>();
        services.AddScoped<ISchemaCheckConsoleRunnerLogger, SchemaCheckConsoleLogger>();
        services.AddScoped<IConnectionTester, ConnectionTester>();
        services.AddScoped<ITestConnectionConsoleRunnerLogger, TestConnectionConsoleLogger>();
        return services;
    }

    /// <summary>
    /// The identity store (GalviZa.Identity on the identity database) and the console's user, role
    /// and claim type services over it. A custom identity type brings its own store factory
    /// (AdminUIBuilder.WithIdentityStore), so only the lookup normalizer is added for it.
    /// </summary>
    private static IServiceCollection AddIdentityServices(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        if (configuration.IdentityType == IdentityType.Builtin)
        {
            // The user and role managers over GalviZa.Identity's stores; AddIdentityDatabase gives
            // their context the identity connection.
            services.AddGalviZaAdminUiConfiguration(_ => { });
            services.AddIdentityDatabase(configuration);
            services.AddScoped<IIdentityUnitOfWorkFactory, IdentityUnitOfWorkFactory>();
            services.AddScoped<IUserQueryFactory, LegacyUserQueryFactory>();
            services.AddScoped<IUserManagerFactory, GalviZaUserManagerFactory>();
            services.AddScoped<IGalviZaUserValidator<GalviZa.Identity.GalviZaUser>, GalviZaUserValidator<GalviZa.Identity.GalviZaUser>>();
            services.AddScoped<IRoleManagerFactory, GalviZaRoleManagerFactory>();
        }
        else
        {
            services.AddScoped<ILookupNormalizer, UpperInvariantLookupNormalizer>();
        }

        services.AddScoped<IUserService, UserService>();
        services.AddScoped<IRoleService, RoleService>();
        services.AddScoped<IClaimTypeService, ClaimTypeService>();
        services.AddScoped<IMergeUserService, MergeUserService>();
        services.AddScoped<IInitialAdminCreationService, InitialAdminCreationService>();
        services.AddScoped<IReportsService, ReportsService>();
        services.AddScoped<IUserReport, LockedOutUsersReport>();
        services.AddScoped<IUserReport, UnconfirmedUsersReport>();
        services.AddScoped<IWebhookConfigurationService, GalviZa.Manager.BusinessLogic.Services.WebhookService.WebhookConfigurationService>();
        services.AddScoped<IWebhookService, WebhookService>();
        services.AddScoped<IUserRegistrationService, UserRegistrationService>();
        services.AddScoped<GalviZa.Manager.BusinessLogic.Services.CsvService.ICsvService, GalviZa.Manager.BusinessLogic.Services.CsvService.CsvService>();
        return services;
    }

    /// <summary>
    /// The licence validator and service; UseAdminUI refuses to start with any other
    /// implementation of either.
    /// </summary>
    private static IServiceCollection AddLicensing(this IServiceCollection services)
    {
        services.AddScoped<IAdminUiLicenseValidator, AdminUiLicenseValidator>();
        services.AddScoped<ILicenseValidationService, LicenseValidationService>();
        return services;
    }

    /// <summary>
    /// The audit trail on the audit records database (the platform's AddExtraFeatures calls it):
    /// recording, querying and the descriptions (texts without a resource file read as their keys).
    /// </summary>
    internal static IServiceCollection AddAuditing(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        services.AddDbContext<AuditDatabaseContext>(ConfigureDbContext.ConfigureDbContextConnection(
            configuration.DbProvider, factory => factory.CreateAuditRecordsConnection()));
        services.AddLocalization();
        services.AddSingleton(provider => provider.GetRequiredService<IStringLocalizerFactory>().Create(typeof(AuditTextResources)));
        services.AddScoped<IAuditDescriptionService, AuditDescriptionService>();
        services.AddScoped<IRecordAuditEventsService, RecordAuditEventsService>();
        services.AddScoped<IQueryAuditedEventsService, QueryAuditedEventsService>();
        return services;
    }

    /// <summary>
    /// The permissions the claims handler maps the user's claims to (starter mode grants all), the
    /// console's authorization handler and the internal controllers (AddInternalControllers), and the
    /// framework's authorization for [Authorize] and the MCP endpoint.
    /// </summary>
    private static IServiceCollection AddAuthorizationHandlers(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        services.AddScoped<PermissionService>();
        services.AddScoped<IMapClaimsToPermissions>(provider => provider.GetRequiredService<PermissionService>());
        services.AddScoped<IPermissionService>(provider => new StarterModePermissionService(
            provider.GetRequiredService<PermissionService>(), provider.GetRequiredService<ILicenseValidationService>()));

        services.AddInternalControllers(configuration);

        // This class's namespace has its own AddAuthorization (the platform's starter mode
        // decorator), hence the full name.
        Microsoft.Extensions.DependencyInjection.PolicyServiceCollectionExtensions.AddAuthorization(services);
        return services;
    }

    /// <summary>
    /// Browser sessions sign in through the authority (OpenID Connect, code with PKCE) into a
    /// cookie; API callers send the authority's access tokens (Bearer). The policy scheme picks one
    /// per request (HttpContextExtensions.GetSchemeFromAuthHeader).
    /// </summary>
    private static IServiceCollection AddAuthentication(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        // Access tokens of the authority for the console's API scope; the MCP endpoint takes the
        // same tokens under its own scheme name. Reference tokens, when on, go to introspection.
        void ConfigureBearer(JwtBearerOptions options)
        {
            options.Authority = configuration.AuthorityUrl;
            options.RequireHttpsMetadata = configuration.RequireHttpsMetadata;
            options.MapInboundClaims = false;
            options.TokenValidationParameters.ValidAudience = string.IsNullOrEmpty(configuration.AdminUICustomScopeName)
                ? "admin_api"
                : configuration.AdminUICustomScopeName;
            options.TokenValidationParameters.NameClaimType = "name";
            options.TokenValidationParameters.RoleClaimType = "role";
            if (configuration.ReferenceTokenOptions.UseReferenceTokens)
            {
                options.ForwardDefaultSelector = Selector.ForwardReferenceToken();
            }
        }

        var authentication = services.AddAuthentication(options =>
            {
                options.DefaultScheme = AdminUIScheme;
                // the identity store's AddIdentity makes its own cookie the scheme that authenticates
                options.DefaultAuthenticateScheme = AdminUIScheme;
                options.DefaultChallengeScheme = "oidc";
                options.DefaultSignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;
                options.DefaultSignOutScheme = CookieAuthenticationDefaults.AuthenticationScheme;
            })
            .AddPolicyScheme(AdminUIScheme, AdminUIScheme, options =>
                options.ForwardDefaultSelector = context => context.GetSchemeFromAuthHeader(CookieAuthenticationDefaults.AuthenticationScheme))
            .AddCookie(CookieAuthenticationDefaults.AuthenticationScheme)
            .AddAdminUIOpenId(configuration)
            .AddJwtBearer("Bearer", ConfigureBearer)
            .AddJwtBearer("McpAuth", ConfigureBearer);

        if (configuration.ReferenceTokenOptions.UseReferenceTokens)
        {
            authentication.AddOAuth2Introspection("introspection", options =>
            {
                options.Authority = configuration.AuthorityUrl;
                options.DiscoveryPolicy.RequireHttps = configuration.RequireHttpsMetadata;
                options.ClientId = string.IsNullOrEmpty(configuration.AdminUICustomScopeName) ? "admin_api" : configuration.AdminUICustomScopeName;
                options.ClientSecret = configuration.ReferenceTokenOptions.Secret;
                options.TokenRetriever = FormBodyTokenRetriever.FromFormBody;
            });
        }

        return services;
    }

    /// <summary>
    /// Key persistence and protection as configured (DataProtectionOptions); without either, keys
    /// stay in memory and are not encrypted at rest (both are logged as warnings).
    /// </summary>
    private static IServiceCollection AddDataProtection(this IServiceCollection services, IAdminUIConfiguration configuration)
    {
        var logger = LoggerFactory.Create(options => options.AddConsole()).CreateLogger("AdminUI.DataProtection");
        services.AddDataProtection()
            .SetApplicationName("AdminUI")
            .ConfigurePersistence(configuration, services, logger)
            .ConfigureProtection(configuration, logger, new ConfigurationCertificateLoader(configuration));
        return services;
    }
}
