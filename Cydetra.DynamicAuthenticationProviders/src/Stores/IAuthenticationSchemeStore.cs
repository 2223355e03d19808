/*
 * Asynchronous store for dynamic authentication schemes: add one, fetch one by its scheme string,
 * or fetch them all.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydetra.DynamicAuthenticationProviders.Stores;

public interface IAuthenticationSchemeStore
{
	Task AddScheme(DynamicAuthenticationScheme scheme);
	Task<DynamicAuthenticationScheme> GetScheme(string scheme);
	Task<IEnumerable<DynamicAuthenticationScheme>> GetAllSchemes();
}
