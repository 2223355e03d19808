using System.Threading.Tasks;
using CYDETRA.Audit;
using GalviZa.Manager.BusinessLogic.Services.AuditQueries;

namespace GalviZa.Manager.BusinessLogic.Services.Auditing
{
    public interface IQueryAuditedEventsService
    {
        /// <summary>
        /// Runs the search over the audit trail; a search that can't be run throws
        /// AuditQueryValidationException.
        /// </summary>
        Task<IAuditQueryResult> ExecuteQuery(AuditQuery query);
    }
}
