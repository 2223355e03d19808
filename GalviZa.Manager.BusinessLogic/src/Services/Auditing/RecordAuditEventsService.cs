using System;
using System.Security.Claims;
using CYDETRA.Audit;
using CYDETRA.Audit.EF;
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.AspNetCore.Http;

namespace GalviZa.Manager.BusinessLogic.Services.Auditing
{
    /// <summary>
    /// Writes the console's audit events to the audit trail database, as done by the signed-in user
    /// (or by the console itself when no one is signed in). Reads ("ActionGet...") are only
    /// recorded when AuditReadActions is set.
    /// </summary>
    public class RecordAuditEventsService : AuditEventsRecorder, IRecordAuditEventsService
    {
        public const string Source = "AdminUI";
        /// <summary>
        /// Actor reported when no user is signed in, with the source name as both its id and its
        /// name.
        /// </summary>
        private static readonly ResourceActor Console = new("Machine", Source, Source);

        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly bool auditReadActions;

        /// <summary>
        /// A null configuration leaves read auditing off and passes no culture to the base
        /// recorder.
        /// </summary>
        public RecordAuditEventsService(AuditDatabaseContext context, IHttpContextAccessor httpContextAccessor, IAdminUIConfiguration configuration)
            : base(context, Source, Console, null, configuration?.AuditRecordsCulture)
        {
            this.httpContextAccessor = httpContextAccessor ?? throw new ArgumentNullException(nameof(httpContextAccessor));
            auditReadActions = configuration?.AuditReadActions ?? false;
        }

        /// <summary>
        /// new hides the base method, so the read filter applies only through this type or its
        /// interface, not through an AuditEventsRecorder reference.
        /// </summary>
        public new void RecordSuccess(string action, string resourceType, string resourceIdentifier, string resourceName, FormattedString description)
        {
            // The prefix test is ordinal and case-sensitive. A null action is still recorded.
            if (auditReadActions || action?.StartsWith("ActionGet", StringComparison.Ordinal) != true)
            {
                base.RecordSuccess(action, resourceType, resourceIdentifier, resourceName, description);
            }
        }

        public override ResourceActor GetResourceActor()
        {
            var user = httpContextAccessor.HttpContext?.User;
            // The "sub" claim is preferred over NameIdentifier.
            var subject = user?.FindFirst("sub")?.Value ?? user?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            if (subject is null) return base.GetResourceActor();

            return new ResourceActor("User", subject, user.FindFirst("name")?.Value ?? user.Identity?.Name ?? subject);
        }
    }
}
