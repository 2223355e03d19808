/*
 * Maps SAML service provider interfaces and DTOs in both directions, service DTO lists to service
 * lists, and certificates to descriptions; it also builds an update request from a client id and
 * an update DTO.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using GalviZa.Manager.BusinessLogic.Dtos.SAML;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Services.Saml;
using GalviZa.Manager.Models.SAML;

namespace GalviZa.Manager.BusinessLogic.Mappers;
public interface IServiceProviderMapper : 
    IMapper<ISamlServiceProvider, SamlServiceProviderDTO>,
    IMapper<SamlServiceProviderDTO, ISamlServiceProvider>, 
    IMapper<List<SamlServiceDTO>, List<ISamlService>>,
    IMapper<X509Certificate2, CertificateDescriptionDTO>
{
    ServiceProviderUpdateRequest MapToServiceModel(string clientDbId, UpdateSamlServiceProviderDTO serviceProviderDto);
}
