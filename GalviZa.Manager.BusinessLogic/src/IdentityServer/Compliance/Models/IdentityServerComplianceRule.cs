/*
 * Compliance rule type fixed to DuendeClient, adding nothing to the base record.
 */
namespace GalviZa.Manager.BusinessLogic.IdentityServer.Compliance.Models;

using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Entities.Services;

public record IdentityServerComplianceRule : ComplianceRule<DuendeClient>
{
}
