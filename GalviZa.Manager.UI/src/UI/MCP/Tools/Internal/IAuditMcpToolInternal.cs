/*
 * Queries audited events for MCP tools in six forms: all events, events for one user and events
 * for one client, each as a normal result or as CSV. Every method shares the same optional
 * filters, so by default results are ordered descending, bySubject is true and the other filters
 * are null. The user and client variants add one required leading identifier.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.MCP.Tools.Internal;

public interface IAuditMcpToolInternal
{
    /// <summary>
    /// The from and to bounds are strings, so their format is not fixed by this signature. page,
    /// pageSize and success are nullable, so each can be left unset, and success can also be set to
    /// true or false.
    /// </summary>
    Task<IActionResult> QueryAuditedEvents(string from = null, string to = null, int? page = null, int? pageSize = null, bool orderDescending = true, string subject = null, string source = null, string auditAction = null, string resource = null, string resourceType = null, bool? success = null, bool bySubject = true);
    Task<IActionResult> QueryAuditedEventsAsCsv(string from = null, string to = null, int? page = null, int? pageSize = null, bool orderDescending = true, string subject = null, string source = null, string auditAction = null, string resource = null, string resourceType = null, bool? success = null, bool bySubject = true);
    /// <summary>
    /// userId is required and comes first, while the subject filter stays as a separate optional
    /// argument.
    /// </summary>
    Task<IActionResult> QueryAuditedEventsForUser(string userId, string from = null, string to = null, int? page = null, int? pageSize = null, bool orderDescending = true, string subject = null, string source = null, string auditAction = null, string resource = null, string resourceType = null, bool? success = null, bool bySubject = true);
    Task<IActionResult> QueryAuditedEventsForUserAsCsv(string userId, string from = null, string to = null, int? page = null, int? pageSize = null, bool orderDescending = true, string subject = null, string source = null, string auditAction = null, string resource = null, string resourceType = null, bool? success = null, bool bySubject = true);
    /// <summary>
    /// clientId is required and comes first, and the remaining filters match the other queries.
    /// </summary>
    Task<IActionResult> QueryAuditedEventsForClient(string clientId, string from = null, string to = null, int? page = null, int? pageSize = null, bool orderDescending = true, string subject = null, string source = null, string auditAction = null, string resource = null, string resourceType = null, bool? success = null, bool bySubject = true);
    Task<IActionResult> QueryAuditedEventsForClientAsCsv(string clientId, string from = null, string to = null, int? page = null, int? pageSize = null, bool orderDescending = true, string subject = null, string source = null, string auditAction = null, string resource = null, string resourceType = null, bool? success = null, bool bySubject = true);
}
