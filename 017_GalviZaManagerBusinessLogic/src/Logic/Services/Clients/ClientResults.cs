using GalviZa.Manager.BusinessLogic.Models.Clients.ModelResults;
using GalviZa.Manager.BusinessLogic.Models.Clients.Statistics;
using GalviZa.Manager.BusinessLogic.Models.Common;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Clients;

/// <summary>
/// Holds no state yet.
/// </summary>
public class ClientResults
{
    public ClientResults()
    {
            
    }
}
