/*
 * Turns loose, all-optional audit query parameters into an AuditQueryArguments object and forwards
 * it to the internal audit controller, returning that controller's IActionResult unchanged. Six
 * entry points cover all events, one user's events and one client's events, each in a plain and a
 * CSV form. They differ only in which controller method gets the arguments and whether a user or
 * client id goes with them. Every method fills defaults the same way, with the injected
 * TimeProvider supplying the current time, so the default date window follows whatever clock is
 * registered.
 */
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.Models.Audit;
using GalviZa.Manager.UI.Controllers;
using GalviZa.Manager.UI.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.UI.MCP.Tools.Internal;

/// <summary>
/// Inherits from IdentityStoreController, which receives the admin UI configuration and the logger;
/// this class keeps neither itself.
/// </summary>
public class AuditMcpToolInternal : IdentityStoreController, IAuditMcpToolInternal
{
    /// <summary>
    /// Receives every built query; result shaping, paging and CSV output all happen behind this
    /// interface.
    /// </summary>
    private readonly IAuditInternalController auditInternalController;
    /// <summary>
    /// Read only when from or to is null; because it is injected rather than read from DateTime, a
    /// fixed clock can decide the default window.
    /// </summary>
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// No null checks are done here, so a null dependency shows up only when a query method first
    /// uses it.
    /// </summary>
    public AuditMcpToolInternal(
            IAuditInternalController auditInternalController,
            TimeProvider timeProvider,
            ILogger<AuditMcpToolInternal> logger,
            IAdminUIConfiguration adminUiConfiguration)
            : base(adminUiConfiguration, logger)
    {
        this.auditInternalController = auditInternalController;
        this._timeProvider = timeProvider;
    }

    /// <summary>
    /// With every argument omitted, this asks for page 1 of 25 events from the last 30 days, newest
    /// first, with bySubject true and no other filters.
    /// </summary>
    public async Task<IActionResult> QueryAuditedEvents(
        string? from = null, string? to = null, int? page = null, int? pageSize = null, bool orderDescending = true,
        string? subject = null, string? source = null, string? auditAction = null, string? resource = null, string? resourceType = null,
        bool? success = null, bool bySubject = true)
    {
        // From and To are strings in round-trip "o" format (ISO 8601 with offset), and a
        // caller-supplied value is passed through without parsing. If the clock reads T, omitted
        // bounds become T minus 30 days and T, each taken from its own GetUtcNow call. Sort maps
        // orderDescending true to "-when" and false to "when", so the leading minus marks
        // descending order. Null filters stay null.
        var arguments = new AuditQueryArguments
        {
            From = from ?? _timeProvider.GetUtcNow().AddDays(-30).ToString("o"),
            To = to ?? _timeProvider.GetUtcNow().ToString("o"),
            Page = page ?? 1,
            PageSize = pageSize ?? 25,
            Sort = orderDescending ? "-when" : "when",
            Subject = subject,
            Source = source,
            AuditAction = auditAction,
            Resource = resource,
            ResourceType = resourceType,
            Success = success,
            BySubject = bySubject
        };

        // Awaited and returned as is; any exception from the controller propagates to the caller.
        return await auditInternalController.QueryAuditedEvents(arguments);
    }

    public async Task<IActionResult> QueryAuditedEventsAsCsv(
        string? from = null, string? to = null, int? page = null, int? pageSize = null, bool orderDescending = true,
        string? subject = null, string? source = null, string? auditAction = null, string? resource = null, string? resourceType = null,
        bool? success = null, bool bySubject = true)
    {
        // Same defaults as QueryAuditedEvents, so a CSV request without explicit paging still
        // sends page 1 and size 25; how these shape the file is decided by the controller.
        var arguments = new AuditQueryArguments
        {
            From = from ?? _timeProvider.GetUtcNow().AddDays(-30).ToString("o"),
            To = to ?? _timeProvider.GetUtcNow().ToString("o"),
            Page = page ?? 1,
            PageSize = pageSize ?? 25,
            Sort = orderDescending ? "-when" : "when",
            Subject = subject,
            Source = source,
            AuditAction = auditAction,
            Resource = resource,
            ResourceType = resourceType,
            Success = success,
            BySubject = bySubject
        };

        // Only the controller method differs from the non-CSV form; the argument object is built
        // identically.
        return await auditInternalController.QueryAuditedEventsAsCsv(arguments);
    }

    /// <summary>
    /// userId is not copied into the arguments but passed beside them, so the optional subject
    /// filter stays independent of it.
    /// </summary>
    public async Task<IActionResult> QueryAuditedEventsForUser(
        string userId, string? from = null, string? to = null, int? page = null, int? pageSize = null, bool orderDescending = true,
        string? subject = null, string? source = null, string? auditAction = null, string? resource = null, string? resourceType = null,
        bool? success = null, bool bySubject = true)
    {
        var arguments = new AuditQueryArguments
        {
            From = from ?? _timeProvider.GetUtcNow().AddDays(-30).ToString("o"),
            To = to ?? _timeProvider.GetUtcNow().ToString("o"),
            Page = page ?? 1,
            PageSize = pageSize ?? 25,
            Sort = orderDescending ? "-when" : "when",
            Subject = subject,
            Source = source,
            AuditAction = auditAction,
            Resource = resource,
            ResourceType = resourceType,
            Success = success,
            BySubject = bySubject
        };

        // Passes userId and the built arguments together; filtering by that user happens in the
        // controller.
        return await auditInternalController.QueryAuditedEventsForUser(userId, arguments);
    }

    /// <summary>
    /// CSV form of the per-user query, with identical defaults and the same separate userId.
    /// </summary>
    public async Task<IActionResult> QueryAuditedEventsForUserAsCsv(
        string userId, string? from = null, string? to = null, int? page = null, int? pageSize = null, bool orderDescending = true,
        string? subject = null, string? source = null, string? auditAction = null, string? resource = null, string? resourceType = null,
        bool? success = null, bool bySubject = true)
    {
        var arguments = new AuditQueryArguments
        {
            From = from ?? _timeProvider.GetUtcNow().AddDays(-30).ToString("o"),
            To = to ?? _timeProvider.GetUtcNow().ToString("o"),
            Page = page ?? 1,
            PageSize = pageSize ?? 25,
            Sort = orderDescending ? "-when" : "when",
            Subject = subject,
            Source = source,
            AuditAction = auditAction,
            Resource = resource,
            ResourceType = resourceType,
            Success = success,
            BySubject = bySubject
        };

        return await auditInternalController.QueryAuditedEventsForUserAsCsv(userId, arguments);
    }

    /// <summary>
    /// clientId is handled like userId in the per-user methods: kept out of the arguments and
    /// passed beside them.
    /// </summary>
    public async Task<IActionResult> QueryAuditedEventsForClient(
        string clientId, string? from = null, string? to = null, int? page = null, int? pageSize = null, bool orderDescending = true,
        string? subject = null, string? source = null, string? auditAction = null, string? resource = null, string? resourceType = null,
        bool? success = null, bool bySubject = true)
    {
        var arguments = new AuditQueryArguments
        {
            From = from ?? _timeProvider.GetUtcNow().AddDays(-30).ToString("o"),
            To = to ?? _timeProvider.GetUtcNow().ToString("o"),
            Page = page ?? 1,
            PageSize = pageSize ?? 25,
            Sort = orderDescending ? "-when" : "when",
            Subject = subject,
            Source = source,
            AuditAction = auditAction,
            Resource = resource,
            ResourceType = resourceType,
            Success = success,
            BySubject = bySubject
        };

        // Passes clientId and the built arguments together; filtering by that client happens in
        // the controller.
        return await auditInternalController.QueryAuditedEventsForClient(clientId, arguments);
    }

    /// <summary>
    /// CSV form of the per-client query, with the same defaults and the same separate clientId.
    /// </summary>
    public async Task<IActionResult> QueryAuditedEventsForClientAsCsv(
        string clientId, string? from = null, string? to = null, int? page = null, int? pageSize = null, bool orderDescending = true,
        string? subject = null, string? source = null, string? auditAction = null, string? resource = null, string? resourceType = null,
        bool? success = null, bool bySubject = true)
    {
        var arguments = new AuditQueryArguments
        {
            From = from ?? _timeProvider.GetUtcNow().AddDays(-30).ToString("o"),
            To = to ?? _timeProvider.GetUtcNow().ToString("o"),
            Page = page ?? 1,
            PageSize = pageSize ?? 25,
            Sort = orderDescending ? "-when" : "when",
            Subject = subject,
            Source = source,
            AuditAction = auditAction,
            Resource = resource,
            ResourceType = resourceType,
            Success = success,
            BySubject = bySubject
        };

        // Result returned without change, so the controller decides the content type and status of
        // the CSV response.
        return await auditInternalController.QueryAuditedEventsForClientAsCsv(clientId, arguments);
    }
}
