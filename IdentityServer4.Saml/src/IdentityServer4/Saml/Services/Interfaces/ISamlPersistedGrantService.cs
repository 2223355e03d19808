/*
 * Stores a validated request and returns a key, which GetRequest later uses to load that same
 * request back.
 */
using System.Threading.Tasks;
using IdentityServer4.Saml.Validation.Models;

namespace IdentityServer4.Saml.Services.Interfaces
{
    public interface ISamlPersistedGrantService
    {
        Task<ValidatedSamlMessage> GetRequest(string key);

        Task<string> StoreRequest(ValidatedSamlMessage request);
    }
}
