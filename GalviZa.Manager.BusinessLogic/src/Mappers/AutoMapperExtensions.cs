/*
 * Maps a client-creation DTO to the wizard client model that matches its ClientType, casting to
 * the SAML or WS-Fed DTO subtype first so AutoMapper applies that subtype's mapping.
 */
using AutoMapper;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Models.Clients;
using GalviZa.Manager.Models;
using GalviZa.Manager.Models.SAML;

namespace GalviZa.Manager.BusinessLogic.Mappers;

public static class AutoMapperExtensions
{
    /// <summary>
    /// A Saml or WsFed ClientType on a DTO of another runtime type throws InvalidCastException; any
    /// other ClientType uses the base generic mapping.
    /// </summary>
    public static NewGenericWizardClient ToNewGenericClient(this IMapper mapper, CreateClientDto createClientDto)
        => createClientDto.ClientType switch
        {
            GenericClientType.Saml => mapper.Map<NewSamlWizardClient>((SamlCreateClientDto) createClientDto),
            GenericClientType.WsFed => mapper.Map<NewWsFedWizardClient>((WsFedCreateClientDto) createClientDto),
            _ => mapper.Map<NewGenericWizardClient>(createClientDto)
        };
}
