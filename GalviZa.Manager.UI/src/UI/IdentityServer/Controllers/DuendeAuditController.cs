/*
 * Reuses every AuditController action unchanged, only handing the injected audit internal
 * controller to the base constructor.
 */
using GalviZa.Manager.UI.Controllers;
using GalviZa.Manager.UI.Controllers.Internal;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.IdentityServer.Controllers;

public class DuendeAuditController : AuditController
{
    public DuendeAuditController(IAuditInternalController auditInternalController)
        : base(auditInternalController) { }
}
