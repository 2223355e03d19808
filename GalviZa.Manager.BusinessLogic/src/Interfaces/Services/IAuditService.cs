/*
 * Contract for building an audit query from identifier, user and optional date-range filters, then
 * fetching one page of matching records together with the total count.
 */
using GalviZa.Manager.BusinessLogic.Entities;
using CYDETRA.Audit;
using System;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
	public interface IAuditService
	{
		IAuditQuery GetAuditQuery(
			IAuditQuery query,
			string eventGuid, string correlationId, string triggeredByUserId, string triggeredForUserId,
			DateTime? start, DateTime? end);

		Task<(int total, IAuditRecord[] results)> GetResults(IAuditQuery query, AuditQueryPagination pagination);
	}
}
