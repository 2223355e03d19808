/*
 * Exposes audit-event queries over HTTP for all events, for one user or for one client, each as
 * JSON on GET and as CSV on POST to the same path. Every action forwards its arguments to the
 * injected internal controller and returns that call's task unchanged, so validation and the 400
 * responses are produced there. The class is abstract, and ASP.NET Core only discovers concrete
 * controllers, so these routes exist only through a derived class that supplies the internal
 * controller.
 */
using System.Threading.Tasks;
using GalviZa.Manager.Models.Audit;
using GalviZa.Manager.UI.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers
{
    public abstract class AuditController : ControllerBase
    {
        protected readonly IAuditInternalController AuditInternalController;
        protected AuditController(IAuditInternalController auditInternalController)
        {
            // Throwing here means a missing registration fails when the controller is built rather
            // than on the first request.
            AuditInternalController = auditInternalController ?? throw new ArgumentNullException(nameof(auditInternalController));
        }

        /// <summary>
        /// Route templates beginning with a slash are absolute, so any route prefix on a derived
        /// controller is not applied to these paths.
        /// </summary>
        [HttpGet("/auditedEvents")]
        [ProducesResponseType(typeof(AuditQueryResults), 200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public Task<IActionResult> QueryAuditedEvents(AuditQueryArguments queryArguments)
        {
            return AuditInternalController.QueryAuditedEvents(queryArguments);
        }

        /// <summary>
        /// This shares the GET path, and the HTTP method alone selects CSV output instead of JSON.
        /// </summary>
        [HttpPost("/auditedEvents")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(400)]
        [Produces("text/csv")]
        public Task<IActionResult> QueryAuditedEventsAsCsv(AuditQueryArguments queryArguments)
        {
            return AuditInternalController.QueryAuditedEventsAsCsv(queryArguments);
        }

        /// <summary>
        /// The userId route segment is bound separately from the query arguments and passed through
        /// as a string without checks here.
        /// </summary>
        [HttpGet("/users/{userId}/auditedEvents")]
        [ProducesResponseType(typeof(AuditQueryResults), 200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public Task<IActionResult> QueryAuditedEventsForUser(string userId, AuditQueryArguments queryArguments)
        {
            return AuditInternalController.QueryAuditedEventsForUser(userId, queryArguments);
        }

        [HttpPost("/users/{userId}/auditedEvents")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(400)]
        [Produces("text/csv")]
        public Task<IActionResult> QueryAuditedEventsForUserAsCsv(string userId, AuditQueryArguments queryArguments)
        {
            return AuditInternalController.QueryAuditedEventsForUserAsCsv(userId, queryArguments);
        }

        [HttpGet("/clients/{clientId}/auditedEvents")]
        [ProducesResponseType(typeof(AuditQueryResults), 200)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public Task<IActionResult> QueryAuditedEventsForClient(string clientId, AuditQueryArguments queryArguments)
        {
            return AuditInternalController.QueryAuditedEventsForClient(clientId, queryArguments);
        }

        [HttpPost("/clients/{clientId}/auditedEvents")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(400)]
        [Produces("text/csv")]
        public Task<IActionResult> QueryAuditedEventsForClientAsCsv(string clientId, AuditQueryArguments queryArguments)
        {
            return AuditInternalController.QueryAuditedEventsForClientAsCsv(clientId, queryArguments);
        }
    }
}
