/*
 * Extension on a built host that resolves the registered policy decision point and returns its
 * policy preloading task.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Cydetra.Enforcer.PDP;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.AspNetCore
{
    public static class HostExtensions
    {
        public static Task PreLoadPolicies(this IHost host)
        {
            // This throws if no IPolicyDecisionPoint was registered.
            var pdp = host.Services.GetRequiredService<IPolicyDecisionPoint>();
            return pdp.PreLoadPolicies();
        }
    }
}
