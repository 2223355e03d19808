/*
 * Loads all identity resources from a freshly created unit of work and maps each one to its
 * import/export form. The unit of work is disposed as the method returns, so mapping has to finish
 * inside the using block.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public class IdentityResourceExportService : IIdentityResourceExportService
{
    private readonly IUnitOfWorkFactory uowFactory;
    private readonly IExportClientMapper mapper;

    public IdentityResourceExportService(
        IUnitOfWorkFactory uowFactory, 
        IExportClientMapper mapper)
    {
        this.uowFactory = uowFactory ?? throw new ArgumentNullException(nameof(uowFactory));
        this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public async Task<IEnumerable<ImportExportIdentityResource>> GetIdentityResources()
    {
        using (var uow = uowFactory.Create())
        {
            var repositoryResults = await uow.IdentityResourceRepository.GetAll();

            // ToList runs the mapper now, while the unit of work is still open, rather than later
            // when the caller enumerates the result.
            return repositoryResults.Select(identityResource =>
            {
                return mapper.MapIdentityResource(identityResource);
            }).ToList();
        }
    }
}
