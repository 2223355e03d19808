using GalviZa.Manager.BusinessLogic.Entities;

using GalviZa.Manager.BusinessLogic.Shared.Models;
namespace GalviZa.Manager.Controllers
{
    public class AuditQueryArguments
    {
        /// <summary>
        /// Filters are kept as raw strings; parsing happens where the query is built.
        /// </summary>
        public string From { get; set; } = default!;
        public string To { get; set; } = default!;
        public int? Page { get; set; }
        public int? PageSize { get; set; }
        public string Sort { get; set; } = default!;
        public string Subject { get; set; } = default!;
        public string Source { get; set; } = default!;
        public string AuditAction { get; set; } = default!;
        public string Resource { get; set; } = default!;
        public string ResourceType { get; set; } = default!;
        public bool? Success { get; set; }
        /// <summary>
        /// Defaults to true when the request omits it.
        /// </summary>
        public bool BySubject { get; set; } = true;
    }

    public class AuditQueryResults : PagedResult<AuditQueryRow>
    {
    }

}
