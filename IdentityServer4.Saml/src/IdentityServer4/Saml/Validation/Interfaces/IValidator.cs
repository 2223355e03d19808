/*
 * Minimal validator contract that runs a check and returns a SamlValidationResult.
 */
using IdentityServer4.Saml.Validation.Models;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Validation.Interfaces
{
    public interface IValidator
    {
        Task<SamlValidationResult> Validate();
    }
}
