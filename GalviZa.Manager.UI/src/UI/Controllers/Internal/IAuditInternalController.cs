/*
 * Declares audit event query endpoints for all events, for one user and for one client. Each is
 * offered both as a normal result and as a CSV result, and all are filtered by the shared
 * AuditQueryArguments.
 */
using GalviZa.Manager.Models.Audit;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers.Internal;

public interface IAuditInternalController
{
    Task<IActionResult> QueryAuditedEvents(AuditQueryArguments queryArguments);
    Task<IActionResult> QueryAuditedEventsAsCsv(AuditQueryArguments queryArguments);
    Task<IActionResult> QueryAuditedEventsForUser(string userId, AuditQueryArguments queryArguments);
    Task<IActionResult> QueryAuditedEventsForUserAsCsv(string userId, AuditQueryArguments queryArguments);
    Task<IActionResult> QueryAuditedEventsForClient(string clientId, AuditQueryArguments queryArguments);
    Task<IActionResult> QueryAuditedEventsForClientAsCsv(string clientId, AuditQueryArguments queryArguments);
}
