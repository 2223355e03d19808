/*
 * Registers the Duende admin UI in a service collection. The public and internal overloads all
 * lead to one private method. That method applies the caller's settings callback, then builds and
 * validates the configuration. It registers the configuration and a derived set-configuration as
 * singletons, then adds common, platform, authorization, migration and MCP services. It returns a
 * builder over the same collection.
 */
using Cydetra.Enforcer.AspNetCore;
using Cydetra.Enforcer.PDP;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.UI.IdentityServer.Builder;
using GalviZa.Manager.UI.Duende.MCP;
using Microsoft.Extensions.Configuration;

namespace GalviZa.Manager.UI.Extensions.DependencyInjection
{
    public static class AddAdminUIExtensions
    {
        public static DuendeAdminUIBuilder AddAdminUI(this IServiceCollection services, Action<IDuendeAdminUISettings>? options = null)
        {
            // Builds a provider from the registrations made so far, only to read IConfiguration
            // for the default settings.
            var configuration = services.BuildServiceProvider().GetService<IConfiguration>()!;
            return services.AddAdminUI(new DuendeAdminUISettings(configuration), new AdminUIMigrationSettings(), options);
        }

        public static DuendeAdminUIBuilder AddAdminUI(this IServiceCollection services, IDuendeAdminUISettings settings)
        {
            // Passes no callback, so the given settings are used as they are.
            return services.AddAdminUI(settings, new AdminUIMigrationSettings(), null);
        }

        internal static DuendeAdminUIBuilder AddAdminUI(this IServiceCollection services, IDuendeAdminUISettings settings, IAdminUIMigrationSettings migrationSettings)
        {
            // The only overload that marks the setup as not using the admin UI package; the others
            // keep the default of true.
            return services.AddAdminUI(settings, migrationSettings, null, false);
        }

        private static DuendeAdminUIBuilder AddAdminUI(this IServiceCollection services, IDuendeAdminUISettings settings, IAdminUIMigrationSettings migrationSettings, Action<IDuendeAdminUISettings>? options, bool usingAdminUIPackage = true)
        {
            // Runs before the configuration is built, so any changes the callback makes are
            // covered by Validate.
            options?.Invoke(settings);

            var adminUIConfiguration = new AdminUIConfiguration(settings, migrationSettings)
            {
                UsingAdminUiPackage = usingAdminUIPackage,
                IdentityPlatform = SupportedIdentityPlatforms.Duende
            };
            adminUIConfiguration.Validate();

            services.AddSingleton<IAdminUIConfiguration>(adminUIConfiguration);

            var adminUISetConfiguration = new AdminUISetConfiguration(adminUIConfiguration);

            // With a custom identity type, bootstrap is turned off in the registered
            // set-configuration.
            if (adminUIConfiguration.IdentityType == IdentityType.Custom)
            {
                adminUISetConfiguration.DisableBootstrap = true;
            }

            services.AddSingleton<IAdminUISetConfiguration>(adminUISetConfiguration);

            services.ConfigureCommonServices(adminUIConfiguration);
            services.ConfigurePlatformServices(adminUIConfiguration);
            // Authentication and the admin scope are checked before starter mode and the permissions
            services.Decorate<IAuthorizationHandler, AuthorizedAndCorrectScopesAuthorizationHandler>();
            // The Enforcer path (FeatureFlagOptions.EnableEnforcerAuthorization) decides with this policy
            services.AddPolicyEnforcementPoint()
                .AddPolicyFile(Path.Combine(AppContext.BaseDirectory, "Authorization", "enforcer-policy.json"))
                .AddClaimsAttributeValueProvider(null);
            services.ConfigureMigrationServices(adminUIConfiguration);

            services.AddMcpForDuende();

            // Wraps the same collection, so further builder calls add to these registrations.
            return new DuendeAdminUIBuilder(services);
        }
    }
}
