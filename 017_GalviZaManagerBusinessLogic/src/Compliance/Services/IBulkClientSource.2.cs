using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services
{
    /// <summary>
    /// Supplies every client in one call, each wrapped in a BulkClientEntry.
    /// </summary>
    public interface IBulkClientSource<TClient>
    {
        Task<IReadOnlyList<BulkClientEntry<TClient>>> GetAllClientsAsync();
    }
}
