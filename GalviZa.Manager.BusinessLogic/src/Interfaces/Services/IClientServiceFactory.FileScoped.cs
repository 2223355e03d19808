/*
 * Creates an IClientService, either the default one or one for a given client type.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public interface IClientServiceFactory
{
    IClientService Create();
    IClientService Create(GenericClientType clientType);
}
