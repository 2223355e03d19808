/*
 * Carries a compliance report as four read-only lists of per-client results: non-compliant,
 * recommendation, compliant and not-evaluated clients.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.UI.Models.Compliance;


public record ClientComplianceReportDto(
    IReadOnlyList<ClientComplianceResultDto> NonCompliantClients,
    IReadOnlyList<ClientComplianceResultDto> RecommendationClients,
    IReadOnlyList<ClientComplianceResultDto> CompliantClients,
    IReadOnlyList<ClientComplianceResultDto> NotEvaluatedClients);
