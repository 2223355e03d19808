/*
 * Asynchronous string key–value storage: a read that takes a fallback value, and a write.
 */
using System.Threading.Tasks;

namespace GalviZa.Manager.Api.Policy
{
    public interface IAdminUIConfigurationRepository
    {
        Task<string> TryGetValue(string key, string defaultValue);

        Task SetValue(string key, string value);
    }
}
