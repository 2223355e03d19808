using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Validation.Models;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Generators
{
    /// <summary>
    /// Default hook that returns the response unchanged; replace it to customise single sign-on
    /// responses.
    /// </summary>
    public class DefaultCustomSaml2SingleSignOnGenerator : ICustomSaml2SingleSignOnGenerator
    {
        /// <summary>
        /// No op, Used when no injection is performed
        /// </summary>
        /// <param name="response"> The saml response </param>
        /// <param name="request"> The original request from the SP </param>
        public Task<Saml2Response> CreateResponseAsync(Saml2Response response, ValidatedSamlMessage request)
        {
            return Task.FromResult(response);
        }
    }
}
