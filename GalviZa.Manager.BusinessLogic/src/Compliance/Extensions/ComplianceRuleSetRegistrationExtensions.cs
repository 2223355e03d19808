/*
 * Registers a compliance rule set provider for a client type as a singleton, either by provider
 * type or from an existing instance.
 */
using GalviZa.Manager.BusinessLogic.Compliance.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.BusinessLogic.Compliance.Extensions
{
	public static class ComplianceRuleSetRegistrationExtensions
	{
		public static IServiceCollection AddComplianceRuleSet<TClient, TProvider>(
			this IServiceCollection services
		) where TProvider : class, IComplianceRuleSetProvider<TClient>
		{
			services.AddSingleton<IComplianceRuleSetProvider<TClient>, TProvider>();
			return services;
		}

		public static IServiceCollection AddComplianceRuleSet<TClient>(
			this IServiceCollection services,
			IComplianceRuleSetProvider<TClient> provider
		)
		{
			// The service type is inferred from the parameter, so the instance is registered as
			// IComplianceRuleSetProvider<TClient>.
			services.AddSingleton(provider);
			return services;
		}
	}
}
