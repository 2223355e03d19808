/*
 * Builds, from one admin UI configuration, the fixed set of identity-server entities the admin
 * product needs: API and identity resources, scopes, the admin UI client, a default access-policy
 * entry and a resource for the MCP tools. Everything is created in the constructor and exposed
 * through getter-only properties, so each instance is a snapshot of the configuration at
 * construction time. Scopes are built before the resources and client that list their names. The
 * reference-token setting decides both the client's token type and whether the admin API resource
 * carries a secret.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using Newtonsoft.Json;

namespace GalviZa.Manager.BusinessLogic.Bootstrap;

public class DuendeBootstrapEntityStore
{
    public ApiResource AdminApiResource { get; }
    public Scope AdminApiScope { get; }
    public Scope AdminApiReadOnlyScope { get; }
    public Client AdminUiClient { get; }
    public IdentityResource AdminUiResource { get; }
    public ApiResource UiWebhookResource { get; }
    public Scope UiWebHookScope { get; }
    /// <summary>
    /// Private, so callers can reach this scope only through its name in AdminApiResource.Scopes.
    /// </summary>
    private Scope UiPublicScope { get; }
    public ConfigurationEntry PolicyConfig { get; }

    public ApiResource AdminMcpResource { get; }
    public Scope AccessMcpScope { get; }
    public Scope UsersReadMcpScope { get; }
    public Scope UsersWriteMcpScope { get; }
    public Scope UsersDeleteMcpScope { get; }
    public Scope IdpReadMcpScope { get; }
    public Scope IdpWriteMcpScope { get; }
    public Scope IdpDeleteMcpScope { get; }
    public Scope AuditsMcpScope { get; }

    public DuendeBootstrapEntityStore(IAdminUIConfiguration adminUiConfiguration)
    {
        // A null configuration throws here before any entity is built; the nested
        // ReferenceTokenOptions and McpOptions are read later without a check, so they must be
        // non-null too.
        ArgumentNullException.ThrowIfNull(adminUiConfiguration, nameof(adminUiConfiguration));

        UiPublicScope = new DuendeScope()
        {
            Name = "admin_ui_public",
            DisplayName = "Admin UI Public",
            Description = "Access to user editable features",
            Required = false,
            ShowInDiscoveryDocument = false,
        };
        // The full-access scope and the admin API resource share the configured name, so one value
        // names both entities.
        AdminApiScope = new DuendeScope()
        {
            Name = adminUiConfiguration.AdminUICustomScopeName,
            DisplayName = "Admin API",
            Description = "Full access to API backing the Admin UI Product",
            Required = true,
            ShowInDiscoveryDocument = false,
            UserClaims = new List<string>() { "role", "name" }
        };
        // The read-only name is derived by suffix: a configured name "admin_api" gives
        // "admin_api_readonly".
        AdminApiReadOnlyScope = new DuendeScope()
        {
            Name = adminUiConfiguration.AdminUICustomScopeName + "_readonly",
            DisplayName = "Admin API Read Only",
            Description = "Read only access to API backing the Admin UI Product",
            Required = true,
            ShowInDiscoveryDocument = false,
            UserClaims = new List<string>() { "role", "name" }
        };
        // Must follow the three scope initializers, because Scopes copies their Name values; built
        // earlier, those properties would still be null.
        AdminApiResource = new DuendeApiResource()
        {
            Name = adminUiConfiguration.AdminUICustomScopeName,
            DisplayName = "Admin API",
            Description = "API backing the Admin UI Product",
            Enabled = true,
            RequireResourceIndicator = false,
            Scopes = new List<string>()
            {
                AdminApiScope.Name,
                AdminApiReadOnlyScope.Name,
                UiPublicScope.Name
            },
            Created = DateTime.Now,
            NonEditable = true
        };
        // Identity resource whose name comes from separate configuration; its UserClaims list sets
        // which user claims belong to the profile scope.
        AdminUiResource = new DuendeIdentityResource
        {
            Name = adminUiConfiguration.AdminUIProfileCustomScopeName,
            DisplayName = "Admin UI Profile",
            Description = "Identity data required to access AdminUI",
            Enabled = true,
            Required = true,
            ShowInDiscoveryDocument = false,
            UserClaims = new List<string>() { "openid", "email", "role", "name", "given_name" }
        };
        UiWebHookScope = new DuendeScope()
        {
            Name = "admin_ui_webhooks",
            DisplayName = "Admin UI Webhooks",
            Description = "Access to the Webhooks for admin UI",
            Required = false,
            ShowInDiscoveryDocument = false,
        };
        // Shares the name "admin_ui_webhooks" with UiWebHookScope and lists that scope only;
        // unlike the admin API resource it sets neither Created nor NonEditable.
        UiWebhookResource = new DuendeApiResource()
        {
            Name = "admin_ui_webhooks",
            DisplayName = "Admin UI Webhooks",
            Description = "Access to the Webhooks for admin UI",
            Enabled = true,
            RequireResourceIndicator = false,
            Scopes = new List<string>()
            {
                UiWebHookScope.Name
            },
        };
        // Authorization-code client allowed "openid", the full-access admin scope and the profile
        // resource, but not the read-only, public or webhook scopes. Redirect URIs are joined by
        // plain string concatenation, so a UIUrl ending in "/" gives a doubled slash before
        // "signin-oidc". Lifetimes are in seconds: one hour gives 3600 and one day gives 86400.
        AdminUiClient = new DuendeClient
        {
            ClientId = adminUiConfiguration.AdminUIClientId,
            ClientName = "Admin UI",
            Description = "GalviZa Admin UI",
            AllowedGrantTypes = GrantTypes.Code,
            AllowedScopes = new List<string>
            {
                "openid", AdminApiScope.Name , AdminUiResource.Name
            },
            AllowAccessTokensViaBrowser = false,
            AllowedCorsOrigins = new List<string>(),
            RedirectUris = new List<string>()
            {
                adminUiConfiguration.UIUrl + "/signin-oidc"
            },
            PostLogoutRedirectUris = new List<string>()
            {
                adminUiConfiguration.UIUrl
            },
            NonEditable = true,
            RequireClientSecret = true,
            AllowPlainTextPkce = false,
            AccessTokenLifetime = (int)TimeSpan.FromHours(1).TotalSeconds,
            AbsoluteRefreshTokenLifetime = (int)TimeSpan.FromDays(1).TotalSeconds,
            RequirePkce = true,
            AllowOfflineAccess = true,
            ClientSecrets = new[]
            {
                new Secret
                {
                    // The stored Value is whatever DomainMappers.HashSecret returns for the
                    // configured client secret and the "SharedSecret" tag, and Type repeats that
                    // same tag.
                    Value = DomainMappers.HashSecret(adminUiConfiguration.AdminUIClientSecret, "SharedSecret"),
                    Type = "SharedSecret"
                }
            }
        };
        // Seeds an empty access policy; its Version is the current UTC time formatted with the
        // invariant culture, so each new instance produces a different version string.
        PolicyConfig = new ConfigurationEntry
        {
            Key = "policy",
            Value = JsonConvert.SerializeObject(new AccessPolicyDefinition()
            {
                PolicyClaims = [],
                Version = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture)
            })
        };

        // Runs after the client and resource exist, since it mutates both: reference tokens switch
        // the client's token type and give the admin API resource a hashed secret.
        if (adminUiConfiguration.ReferenceTokenOptions.UseReferenceTokens)
        {
            AdminUiClient.AccessTokenType = AccessTokenType.Reference;
            AdminApiResource.ApiSecrets.Add(new Secret()
            {
                Type = "SharedSecret",
                Value =
                    DomainMappers.HashSecret(adminUiConfiguration.ReferenceTokenOptions.Secret,
                        "SharedSecret")
            });
        }
        else
        {
            // With JWT access tokens the admin API resource is left without API secrets.
            AdminUiClient.AccessTokenType = AccessTokenType.Jwt;
            AdminApiResource.ApiSecrets.Clear();
        }

        // The only MCP scope marked Required; the others leave Required at its default.
        AccessMcpScope = new DuendeScope()
        {
            Name = adminUiConfiguration.McpOptions.ScopeAccess,
            DisplayName = "Access MCP",
            Description = "Allows access to MCP endpoint in the Admin UI Product",
            Required = true,
            ShowInDiscoveryDocument = false,
            UserClaims = new List<string>() { "role", "name" }
        };
        // Like the remaining MCP scopes, its name comes straight from McpOptions and it carries
        // the "role" and "name" user claims.
        UsersReadMcpScope = new DuendeScope()
        {
            Name = adminUiConfiguration.McpOptions.ScopeUsersRead,
            DisplayName = "Users MCP tools Read Only",
            Description = "Read only access to Users MCP tools backing the Admin UI Product",
            ShowInDiscoveryDocument = false,
            UserClaims = new List<string>() { "role", "name" }
        };
        UsersWriteMcpScope = new DuendeScope()
        {
            Name = adminUiConfiguration.McpOptions.ScopeUsersWrite,
            DisplayName = "Users MCP tools Write",
            Description = "Write access to Users MCP tools backing the Admin UI Product",
            ShowInDiscoveryDocument = false,
            UserClaims = new List<string>() { "role", "name" }
        };
        UsersDeleteMcpScope = new DuendeScope()
        {
            Name = adminUiConfiguration.McpOptions.ScopeUsersDelete,
            DisplayName = "Users MCP tools Delete",
            Description = "Delete access to Users MCP tools backing the Admin UI Product",
            ShowInDiscoveryDocument = false,
            UserClaims = new List<string>() { "role", "name" }
        };
        IdpReadMcpScope = new DuendeScope()
        {
            Name = adminUiConfiguration.McpOptions.ScopeIdpRead,
            DisplayName = "IDP MCP tools Read Only",
            Description = "Read only access to IDP MCP tools backing the Admin UI Product",
            ShowInDiscoveryDocument = false,
            UserClaims = new List<string>() { "role", "name" }
        };
        IdpWriteMcpScope = new DuendeScope()
        {
            Name = adminUiConfiguration.McpOptions.ScopeIdpWrite,
            DisplayName = "IDP MCP tools Write",
            Description = "Write access to IDP MCP tools backing the Admin UI Product",
            ShowInDiscoveryDocument = false,
            UserClaims = new List<string>() { "role", "name" }
        };
        IdpDeleteMcpScope = new DuendeScope()
        {
            Name = adminUiConfiguration.McpOptions.ScopeIdpDelete,
            DisplayName = "IDP MCP tools Delete",
            Description = "Delete access to IDP MCP tools backing the Admin UI Product",
            ShowInDiscoveryDocument = false,
            UserClaims = new List<string>() { "role", "name" }
        };
        AuditsMcpScope = new DuendeScope()
        {
            Name = adminUiConfiguration.McpOptions.ScopeAudits,
            DisplayName = "Audits MCP tools",
            Description = "Access to Audits MCP tools backing the Admin UI Product",
            ShowInDiscoveryDocument = false,
            UserClaims = new List<string>() { "role", "name" }
        };

        // Resource name is UIUrl concatenated with the MCP route path, and its Scopes list all
        // eight MCP scope names, so it must be built after them.
        AdminMcpResource = new DuendeApiResource()
        {
            Name = adminUiConfiguration.UIUrl + adminUiConfiguration.McpOptions.RoutePath,
            DisplayName = "Admin MCP",
            Description = "MCP tools backing the Admin UI Product",
            Enabled = true,
            RequireResourceIndicator = false,
            Scopes = new List<string>()
            {
                AccessMcpScope.Name,
                UsersReadMcpScope.Name,
                UsersWriteMcpScope.Name,
                UsersDeleteMcpScope.Name,
                IdpReadMcpScope.Name,
                IdpWriteMcpScope.Name,
                IdpDeleteMcpScope.Name,
                AuditsMcpScope.Name
            },
            Created = DateTime.Now,
            NonEditable = true
        };
    }
}
