/*
 * Registers the compliance rule-set and client validation services for one client type, with
 * rule-set providers, the registry and the startup validator as application-wide singletons and
 * the rest per scope.
 */
using GalviZa.Manager.BusinessLogic.Auditing;
using GalviZa.Manager.BusinessLogic.Compliance.RuleSets;
using GalviZa.Manager.BusinessLogic.Compliance.Services;
using GalviZa.Manager.BusinessLogic.Compliance.Startup;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.UI.Extensions {
    internal static class ComplianceServiceCollectionExtensions {

        /// <summary>
        /// Each generic service is closed over the same TClient, so calling this again for another
        /// client type adds a second set, while non-generic interfaces get one more registration
        /// per call.
        /// </summary>
        internal static IServiceCollection AddComplianceServices<TClient>(this IServiceCollection services) where TClient : class {
            services.AddSingleton<IComplianceRuleSetProvider<TClient>, NoneRuleSetProvider<TClient>>()
                    .AddSingleton<IComplianceRuleSetRegistry<TClient>>(serviceProvider => {
                        // The factory runs on first resolution, so GetServices sees every provider
                        // registered for TClient by then, including ones added after this method.
                        return new InMemoryComplianceRuleSetRegistry<TClient>(
                            // Resolve all registered providers.
                            serviceProvider.GetServices<IComplianceRuleSetProvider<TClient>>(),
                            "oauth-2.1",
                            "1.0");
                    })
                    .AddSingleton<IComplianceRuleSetStartupValidator, ComplianceRuleSetStartupValidator<TClient>>()
                    .AddScoped<IEffectiveRuleSetResolver, EffectiveRuleSetResolver<TClient>>()
                    .AddScoped<IClientComplianceEvaluationService<TClient>, ClientComplianceEvaluationService<TClient>>()
                    .AddScoped<IClientValidationEligibilityService, ClientValidationEligibilityService>()
                    .AddScoped<IComplianceServerSettingsService, PersistentComplianceServerSettingsService<TClient>>()
                    .AddScoped<IComplianceRuleSetAuditWriter, ComplianceRuleSetAuditWriter>()
                    .AddScoped<IClientComplianceValidationService, ClientComplianceValidationService<TClient>>()
                    .AddScoped<IClientComplianceReportBuilder, ClientComplianceReportBuilder>()
                    .AddScoped<IBulkClientSource<TClient>, NullBulkClientSource<TClient>>()
                    .AddScoped<IComplianceRuleSetSummaryService, ComplianceRuleSetSummaryService<TClient>>();
            return services;
        }
    }
}
