using System;
using System.Threading.Tasks;
using CYDETRA.Audit;
using CYDETRA.Audit.EF;
using GalviZa.Manager.BusinessLogic.Extensions;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Services.AuditQueries;

namespace GalviZa.Manager.BusinessLogic.Services.Auditing
{
    /// <summary>
    /// Searches the audit trail database.
    /// </summary>
    public class QueryAuditedEventsService : IQueryAuditedEventsService
    {
        private readonly AuditDatabaseContext context;

        public QueryAuditedEventsService(AuditDatabaseContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// This method is not async, so the null and validation exceptions are thrown at the call
        /// itself, before any task is returned.
        /// </summary>
        public Task<IAuditQueryResult> ExecuteQuery(AuditQuery query)
        {
            ArgumentNullException.ThrowIfNull(query);
            // Equal bounds are allowed. Only a reversed range is rejected.
            if (query.From > query.To) throw new AuditQueryValidationException("From must not be after To");
            // A null PageNumber passes, since a lifted comparison with null is false, and is read
            // as page 1 below.
            if (query.PageNumber < 1) throw new AuditQueryValidationException("Page must be 1 or more");
            if (query.PageSize < 1) throw new AuditQueryValidationException("Page size must be 1 or more");

            IAuditQuery auditQuery = new AuditDatabaseQuery(context, query.From, query.To);
            // Each filter is chained onto the query returned by the previous call, so all of them
            // apply together.
            auditQuery = auditQuery.WithStringQueryArgument(query.Source, auditQuery.AndSource);
            auditQuery = auditQuery.WithStringQueryArgument(query.Subject, auditQuery.AndSubject);
            auditQuery = auditQuery.WithStringQueryArgument(query.SubjectType, auditQuery.AndSubjectType);
            auditQuery = auditQuery.WithStringQueryArgument(query.Action, auditQuery.AndAction);
            auditQuery = auditQuery.WithStringQueryArgument(query.Resource, auditQuery.AndResource);
            auditQuery = auditQuery.WithStringQueryArgument(query.ResourceType, auditQuery.AndResourceType);
            // Without a Success value, successful and failed events both match.
            if (query.Success.HasValue) auditQuery = auditQuery.AndSucceeded(query.Success.Value);

            return auditQuery.OrderByWhen(query.OrderDescending)
                .ExecuteAsync(new AuditQueryPagination(query.PageNumber ?? 1, query.PageSize));
        }
    }
}
