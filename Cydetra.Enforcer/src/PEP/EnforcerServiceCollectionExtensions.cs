using Cydetra.Enforcer.PEP;
using Cydetra.Enforcer.Services.DataMasking;
using Cydetra.Enforcer.Services.Logging;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class EnforcerServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the policy enforcement point. A decision point (AddPolicyFile) and attribute
        /// value providers are added to the returned builder.
        /// </summary>
        public static EnforcerBuilder AddPolicyEnforcementPoint(this IServiceCollection services)
        {
            services.AddLogging();
            services.TryAddSingleton<IEnforcerLoggerFactory, EnforcerLoggerFactory>();
            services.TryAddSingleton<IMaskingOutcomeActionHandlerCreator, MaskingOutcomeActionHandlerCreator>();
            // Scoped, because attribute value providers belong to the request they were made in
            services.TryAddScoped<IPolicyEnforcementPoint, PolicyEnforcementPoint>();
            return new EnforcerBuilder(services);
        }
    }
}
