/*
 * Creates IClientService instances, either with no argument or for a given GenericClientType.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
    public interface IClientServiceFactory
    {
        IClientService Create();
        IClientService Create(GenericClientType clientType);
    }
}
