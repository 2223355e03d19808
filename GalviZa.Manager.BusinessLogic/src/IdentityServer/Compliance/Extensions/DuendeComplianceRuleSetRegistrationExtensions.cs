/*
 * Registers a compliance rule-set provider for DuendeClient by forwarding to the generic
 * registration extension with the client type fixed.
 */
using GalviZa.Manager.BusinessLogic.Compliance.Services;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GalviZa.Manager.BusinessLogic.IdentityServer.Compliance.Extensions;

public static class DuendeComplianceRuleSetRegistrationExtensions
{
    public static IServiceCollection AddComplianceRuleSet<TProvider>(this IServiceCollection services)
        where TProvider : class, IComplianceRuleSetProvider<DuendeClient>
    {
        // Fully qualified to reach the generic overload in another namespace, returning its
        // service collection for chaining.
        return GalviZa.Manager.BusinessLogic.Compliance.Extensions.ComplianceRuleSetRegistrationExtensions
            .AddComplianceRuleSet<DuendeClient, TProvider>(services);
    }
}
