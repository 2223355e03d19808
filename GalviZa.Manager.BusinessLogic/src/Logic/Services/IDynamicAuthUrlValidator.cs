/*
 * Asynchronously fetches an authority's discovery document and checks whether a metadata address
 * is valid.
 */
using GalviZa.Manager.BusinessLogic.Models;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public interface IDynamicAuthUrlValidator
    {
        Task<DiscoveryDocument> GetDiscoveryDoc(string authority);
        Task<bool> ValidateMetadataAddress(string metadataAddr);
    }
}
