/*
 * Exposes read-only searches over audit logs as MCP tools: one general query, plus variants scoped
 * to a single user or a single client. Each method receives its filters as optional tool
 * parameters, and their Description attributes describe those filters to the calling client. Each
 * method forwards every argument unchanged and in order to the injected internal audit service,
 * running the call through the inherited ExecuteMcpTool. No parsing happens here, so the date
 * range stays as strings.
 */
using System;
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;
using GalviZa.Manager.UI.MCP.Tools.Internal;

namespace GalviZa.Manager.UI.MCP.Tools
{
    /// <summary>
    /// McpServerToolType marks the class so the MCP server registers its McpServerTool methods as
    /// tools. The title and descriptions a client sees come from these attributes.
    /// </summary>
    [McpServerToolType]
    public class AuditMcpTools : BaseMcpTools
    {
        /// <summary>
        /// This is the service that does all the querying; every tool method delegates to it, so
        /// this class keeps no state of its own.
        /// </summary>
        private readonly IAuditMcpToolInternal _auditToolInternal;
        public AuditMcpTools(IAuditMcpToolInternal auditToolInternal)
        {
            _auditToolInternal = auditToolInternal;
        }

        /// <summary>
        /// ReadOnly = true tells clients the tool changes nothing. Unlike the user and client
        /// variants, page and pageSize here are plain ints, so an omitted value becomes 1 and 25
        /// and null can never be passed on.
        /// </summary>
        [McpServerTool(Title = "Query audit events", ReadOnly = true), Description("Query audit events with various filters. Use this to search for audit logs in the system.")]
        public async Task<IActionResult> QueryAuditedEvents(
            [Description("Start date (ISO format, e.g., '2023-01-01' or '2023-01-01T10:00:00Z')")] string from = null,
            [Description("End date (ISO format, e.g., '2023-12-31' or '2023-12-31T23:59:59Z')")] string to = null,
            [Description("Page number")] int page = 1,
            [Description("Number of items per page")] int pageSize = 25,
            [Description("Sort order descending")] bool orderDescending = true,
            [Description("Subject/user identifier to filter by")] string subject = null,
            [Description("Source application or system")] string source = null,
            [Description("Audit action to filter by")] string auditAction = null,
            [Description("Resource identifier to filter by")] string resource = null,
            [Description("Resource type to filter by")] string resourceType = null,
            [Description("Filter by success status (true for successful events, false for failures)")] bool? success = null,
            [Description("Whether to filter by subject")] bool bySubject = true
        )
        {
            // The lambda is invoked inside ExecuteMcpTool's try block. Both an exception thrown
            // while starting the call and a faulted task therefore end up as an McpException
            // carrying the message.
            return await ExecuteMcpTool(async () =>
            {
                return await _auditToolInternal.QueryAuditedEvents(from, to, page, pageSize, orderDescending, subject, source, auditAction, resource, resourceType, success, bySubject);
            });
        }

        /// <summary>
        /// Here page and pageSize are nullable with defaults of 1 and 25. Omitting them sends 1 and
        /// 25, while an explicit null is forwarded as null for the internal service to handle.
        /// </summary>
        [McpServerTool(Title = "Query audit events for user", ReadOnly = true), Description("Query audit events for a specific user. Use this to see all audit activity related to a particular user.")]
        public async Task<IActionResult> QueryAuditedEventsForUser(
            [Description("User ID to query audit events for")] string userId,
            [Description("Start date (ISO format, e.g., '2023-01-01' or '2023-01-01T10:00:00Z')")] string from = null,
            [Description("End date (ISO format, e.g., '2023-12-31' or '2023-12-31T23:59:59Z')")] string to = null,
            [Description("Page number")] int? page = 1,
            [Description("Number of items per page")] int? pageSize = 25,
            [Description("Sort order descending")] bool orderDescending = true,
            [Description("Username, id or user identifier to filter by")] string subject = null,
            [Description("Source application or system")] string source = null,
            [Description("Audit action to filter by")] string auditAction = null,
            [Description("Resource identifier to filter by")] string resource = null,
            [Description("Resource type to filter by")] string resourceType = null,
            [Description("Filter by success status (true for successful events, false for failures)")] bool? success = null,
            [Description("Whether to filter by subject")] bool bySubject = true
        )
        {
            // Returning the task from a plain lambda, without async/await, behaves the same as in
            // QueryAuditedEvents, because ExecuteMcpTool still invokes and awaits it inside its
            // try.
            return await ExecuteMcpTool(() => _auditToolInternal.QueryAuditedEventsForUser(userId, from, to, page, pageSize, orderDescending, subject, source, auditAction, resource, resourceType, success, bySubject));
        }

        [McpServerTool(Title = "Query audit events for client", ReadOnly = true), Description("Query audit events for a specific client/application. Use this to see all audit activity related to a particular client application.")]
        public async Task<IActionResult> QueryAuditedEventsForClient(
            [Description("Client ID to query audit events for")] string clientId,
            [Description("Start date (ISO format, e.g., '2023-01-01' or '2023-01-01T10:00:00Z')")] string from = null,
            [Description("End date (ISO format, e.g., '2023-12-31' or '2023-12-31T23:59:59Z')")] string to = null,
            [Description("Page number")] int? page = 1,
            [Description("Number of items per page")] int? pageSize = 25,
            [Description("Sort order descending")] bool orderDescending = true,
            [Description("Subject/user identifier to filter by")] string subject = null,
            [Description("Source application or system")] string source = null,
            [Description("Audit action to filter by")] string auditAction = null,
            [Description("Resource identifier to filter by")] string resource = null,
            [Description("Resource type to filter by")] string resourceType = null,
            [Description("Filter by success status (true for successful events, false for failures)")] bool? success = null,
            [Description("Whether to filter by subject")] bool bySubject = true
        )
        {
            // This forwards the same arguments as the user variant, with clientId in place of
            // userId. All arguments are positional, so their order must stay in step with the
            // internal method.
            return await ExecuteMcpTool(() => _auditToolInternal.QueryAuditedEventsForClient(clientId, from, to, page, pageSize, orderDescending, subject, source, auditAction, resource, resourceType, success, bySubject));
        }
    }
}
