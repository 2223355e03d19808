namespace GalviZa.Manager.BusinessLogic.Logic.Licensing;

/// <summary>
/// Pass clientsBeingAdded to count clients not yet saved; it defaults to 0.
/// </summary>
public interface IClientQuotaService
{
    /// <summary>
    ///     Calculates the number of clients you can add before exceeding license quotas based on the given max clients.
    /// </summary>
    Task<int> GetClientQuotaRemaining(int maxClients, int clientsBeingAdded = 0);
}
