/*
 * Collects import results by kind, with one list of reports each for clients, identity resources,
 * API resources and claim types.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Import;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class ImportAuditReport
{
	/// <summary>
	/// The public fields start as empty lists, so callers can add to them directly.
	/// </summary>
	public List<ImportResourceReport<ClientWithExtensions>> Clients = new ();
	public List<ImportResourceReport<IdentityResource>> IdentityResources = new ();
	public List<ImportResourceReport<ApiResource>> ProtectedResources = new ();
	public List<ImportResourceReport<ClaimType>> ClaimTypes = new ();
}
