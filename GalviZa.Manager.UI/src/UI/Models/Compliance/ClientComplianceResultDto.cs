/*
 * One client's compliance outcome: rule set reference, validation-disabled flag, per-setting
 * results and summary counts, plus optional name and Id.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.UI.Models.Compliance;


public record ClientComplianceResultDto(
    string ClientId,
    RuleSetRefDto EffectiveRuleSetRef,
    bool ValidationDisabled,
    IReadOnlyList<SettingComplianceResultDto> SettingResults,
    ComplianceSummaryCountsDto SummaryCounts,
    string? ClientName = null,
    string? Id = null);
