/*
 * Converts a business-logic ImportConfiguration into the ServiceImportConfiguration used by the
 * services layer.
 */
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.Api.Mappers
{
    public interface IImportConfigurationMapper
    {
        ServiceImportConfiguration MapToServiceImportConfiguration(ImportConfiguration importConfiguration);
    }
}
