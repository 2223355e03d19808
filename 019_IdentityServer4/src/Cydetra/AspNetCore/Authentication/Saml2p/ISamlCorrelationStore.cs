using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public interface ISamlCorrelationStore
    {
        /// <summary>
        /// Add and Remove act on the response, while Get reads from a request.
        /// </summary>
        Task Add(HttpResponse response, string value);

        Task<string> Get(HttpRequest request);

        Task Remove(HttpResponse response);
    }
}
