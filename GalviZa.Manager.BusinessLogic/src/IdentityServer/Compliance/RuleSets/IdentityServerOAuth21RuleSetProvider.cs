/*
 * OAuth 2.1 draft rule set for DuendeClient, identified as "oauth-2.1" at version "1.0". Like the
 * FAPI provider, it supplies metadata and a rule list while DefaultComplianceRuleSetProvider
 * handles evaluation. Its eight rules check grant types, PKCE, plain-text PKCE, client-secret
 * requirement, refresh-token usage, redirect URIs, pushed authorization and client secrets, using
 * the general rules rather than the FAPI-specific ones.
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

public class IdentityServerOAuth21RuleSetProvider : DefaultComplianceRuleSetProvider<DuendeClient>
{
    /// <summary>
    /// Created per instance as an array behind IReadOnlyList; adding a rule means adding its
    /// ComplianceRules member here.
    /// </summary>
    private readonly IReadOnlyList<IdentityServerComplianceRule> _rules = new[]
    {
        ComplianceRules.AllowedGrantTypes,
        ComplianceRules.RequirePkce,
        ComplianceRules.AllowPlainTextPkce,
        ComplianceRules.RequireClientSecret,
        ComplianceRules.RefreshTokenUsage,
        ComplianceRules.RedirectUris,
        ComplianceRules.RequirePushedAuthorization,
        ComplianceRules.ClientSecrets
    };

    /// <summary>
    /// The logger's category is the generic base class, which receives it unchanged.
    /// </summary>
    public IdentityServerOAuth21RuleSetProvider(
        ILogger<DefaultComplianceRuleSetProvider<DuendeClient>> logger) : base(logger)
    {
    }

    protected override string RuleSetIdValue => "oauth-2.1";
    protected override string VersionValue => "1.0";
    protected override string DisplayNameValue => "OAuth 2.1 (draft)";
    protected override string SummaryValue => "Recommended OAuth 2.1 (draft) / OpenID Connect security settings.";
    protected override string SpecificationLinkValue => "https://datatracker.ietf.org/doc/html/draft-ietf-oauth-v2-1";
    protected override DateTime LastUpdatedUtcValue => new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Exposes the same eight-entry list on every access.
    /// </summary>
    protected override IReadOnlyList<IdentityServerComplianceRule> Rules => _rules;
}
