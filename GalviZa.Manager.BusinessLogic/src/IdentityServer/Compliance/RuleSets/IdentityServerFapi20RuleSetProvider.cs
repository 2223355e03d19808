/*
 * FAPI 2.0 rule set for DuendeClient, identified as "fapi-2.0" at version "1.0". It overrides only
 * metadata and the rule list; evaluation comes from DefaultComplianceRuleSetProvider, which takes
 * a logger through the constructor. The seven rules cover client authentication,
 * sender-constrained tokens, refresh-token rotation, pushed authorization, PKCE, disallowing
 * plain-text PKCE and redirect URIs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Compliance.RuleSets;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.IdentityServer.Compliance.Models;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.IdentityServer.Compliance.RuleSets;

public class IdentityServerFapi20RuleSetProvider : DefaultComplianceRuleSetProvider<DuendeClient>
{
    /// <summary>
    /// Built once per instance as an array exposed read-only; order here is the order of the Rules
    /// list the base class declares.
    /// </summary>
    private readonly IReadOnlyList<IdentityServerComplianceRule> _rules = new[]
    {
        ComplianceRules.Fapi20ClientAuthentication,
        ComplianceRules.Fapi20SenderConstrainedTokens,
        ComplianceRules.Fapi20RefreshTokenRotation,
        ComplianceRules.Fapi20RequirePushedAuthorization,
        ComplianceRules.Fapi20RequirePkce,
        ComplianceRules.Fapi20DisallowPlainTextPkce,
        ComplianceRules.Fapi20RedirectUris
    };

    /// <summary>
    /// The logger is typed to the generic base class, not to this provider, and is passed straight
    /// to it.
    /// </summary>
    public IdentityServerFapi20RuleSetProvider(
        ILogger<DefaultComplianceRuleSetProvider<DuendeClient>> logger) : base(logger)
    {
    }

    protected override string RuleSetIdValue => "fapi-2.0";
    protected override string VersionValue => "1.0";
    protected override string DisplayNameValue => "FAPI 2.0";
    protected override string SummaryValue => "Financial-grade API 2.0 security profile requirements.";
    protected override string SpecificationLinkValue => "https://openid.net/specs/fapi-security-profile-2_0-final.html";
    protected override DateTime LastUpdatedUtcValue => new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Returns the same per-instance list on every access.
    /// </summary>
    protected override IReadOnlyList<IdentityServerComplianceRule> Rules => _rules;
}
