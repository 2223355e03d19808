/*
 * Works out how many more clients fit under a limit. It counts the stored clients through a fresh
 * unit of work, then subtracts that count and any pending additions from the maximum.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;

namespace GalviZa.Manager.BusinessLogic.Duende.Logic.Licensing;

public class DuendeClientQuotaService : IClientQuotaService
{
    private readonly IUnitOfWorkFactory idsUowFactory;

    public DuendeClientQuotaService(IUnitOfWorkFactory idsUowFactory)
    {
        this.idsUowFactory = idsUowFactory ?? throw new ArgumentNullException(nameof(idsUowFactory));
    }

    public async Task<int> GetClientQuotaRemaining(int maxClients, int clientsBeingAdded = 0)
    {
        using var uow = this.idsUowFactory.Create();

        var clientCount = await uow.ClientRepository.Count();

        // The result can be zero or negative. For example, maxClients 10 with 8 stored and 3 being
        // added gives 10 - 8 - 3 = -1.
        return maxClients - clientCount - clientsBeingAdded;
    }
}
