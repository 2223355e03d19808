using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;


public interface IClientServiceFactory
{
    //Use for operations that don't care for the discriminated type of client
    IClientService Create();
    /// <summary>
    /// Returns a service for the given client type. Create() without arguments serves operations
    /// that do not depend on the type.
    /// </summary>
    IClientService Create(GenericClientType clientType);
}
