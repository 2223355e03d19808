/*
 * Receives a set of dynamic authentication schemes to load, and returns a task the caller awaits.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydetra.DynamicAuthenticationProviders.Stores;

namespace Cydetra.DynamicAuthenticationProviders.Services;

public interface IOptionsMonitorService
{
	Task LoadSchemes(IEnumerable<DynamicAuthenticationScheme> schemes);
}
