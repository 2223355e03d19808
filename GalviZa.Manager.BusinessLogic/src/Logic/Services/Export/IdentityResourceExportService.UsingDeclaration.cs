/*
 * Loads every identity resource through a unit of work of its own and turns each one into an
 * export entity with the mapper; the unit of work is disposed when the method returns.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Exceptions;
using GalviZa.Manager.BusinessLogic.Interfaces.IdentityServer;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public class IdentityResourceExportService : IIdentityResourceExportService
{
	private readonly IUnitOfWorkFactory uowFactory;
	private readonly IExportClientMapper mapper;

	public IdentityResourceExportService(IUnitOfWorkFactory uowFactory, IExportClientMapper mapper)
	{
		this.uowFactory = uowFactory ?? throw new ArgumentNullException(nameof(uowFactory));
		this.mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
	}
	
    public async Task<IEnumerable<ImportExportIdentityResource>> GetIdentityResources()
    {
        using var uow = uowFactory.Create();
        var resources = await uow.IdentityResourceRepository.GetAll();
        // ToList runs the mapper right away, while the unit of work is still open, rather than
        // leaving a deferred Select for callers.
        return resources.Select(identityResource => mapper.MapIdentityResource(identityResource)).ToList();
    }
}
