/*
 * A paged result whose items are audit query rows.
 */
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.Models.Audit;

public class AuditQueryResults : PagedResult<AuditQueryRow>;
