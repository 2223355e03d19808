/*
 * Key-value access to admin UI configuration entries: get an entry, set a value with an
 * IdentityResult outcome, or delete an entry.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Repository;
public interface IAdminUIConfigurationRepository 
{
    Task<ConfigurationEntry> GetValue(string key);
    Task<IdentityResult> SetValue(string key, string value);
    Task DeleteEntry(string key);
}
