using GalviZa.Manager.Models.SAML;
using GalviZa.Manager.BusinessLogic.Dtos.SAML;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.Api.Mappers
{
    /// <summary>
    /// Two-way mapping between SAML service provider DTOs and service models, plus services and
    /// certificate descriptions.
    /// </summary>
    public interface IServiceProviderMapper : IMapper<ISamlServiceProvider, SamlServiceProviderDTO>,
        IMapper<SamlServiceProviderDTO, ISamlServiceProvider>,
        IMapper<List<SamlServiceDTO>, List<ISamlService>>,
        IMapper<X509Certificate2, CertificateDescriptionDTO>
    {
        /// <summary>
        /// Map to a ServiceProviderUpdateRequest to update a client with
        /// Use the passed in clientId since we could be performing a "rename" with changing ClientId
        /// and would not be able to use the id in the serviceProvider as it could be new value
        /// </summary>
        /// <param name="clientId">ClientId registered in database</param>
        /// <param name="serviceProviderDto">DTO containing changes</param>
        ServiceProviderUpdateRequest Map(string clientId, UpdateSamlServiceProviderDTO serviceProviderDto);
    }
}
