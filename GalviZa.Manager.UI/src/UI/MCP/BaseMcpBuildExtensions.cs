/*
 * Wires an MCP server into the application's service container and request pipeline. AddBaseMcp
 * reads configuration from a temporary provider and registers the internal tool services. It then
 * builds the tool list by reflecting over tool classes, recording each tool's permissions as it
 * goes. An optional override service may replace the tools, resources and prompts before the
 * server is registered with HTTP transport and a list-tools filter. That filter calls
 * GetAuthorizedMcpTools on each listing, keeping only tools that are in the client's scopes and
 * that the chosen authorization handler allows for the tool's annotated action.
 * UseMcpAuthorization adds middleware that redirects unlicensed root-path requests to the login
 * page and continues the pipeline only when DotnetLoginEnabled is set.
 */
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.Authorization;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Logic.Licensing;
using GalviZa.Manager.BusinessLogic.MCP;
using GalviZa.Manager.BusinessLogic.MCP.Models;
using GalviZa.Manager.BusinessLogic.Models;
using GalviZa.Manager.UI.MCP.Services;
using GalviZa.Manager.UI.MCP.Tools;
using GalviZa.Manager.UI.MCP.Tools.Internal;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using Cydetra.Enforcer.PEP;
using Cydetra.Saml.Extensions;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using McpToolsPermissions = GalviZa.Manager.BusinessLogic.MCP.Models.McpToolsPermissions;

namespace GalviZa.Manager.UI.MCP;

public static class BaseMcpBuildExtensions
{
    internal static IMcpServerBuilder AddBaseMcp(this IServiceCollection services, AdminUiMcpOptions adminUiMcpOptions, McpToolsPermissions toolsPermissions, List<McpServerTool>? preloadedTools = null)
    {
        // A provider is built from the registrations made so far, so configuration and the
        // optional override service can be read during registration; the scope is disposed when
        // the method returns.
        using var scope = services.BuildServiceProvider().CreateScope();
        var adminuiConfig = scope.ServiceProvider.GetRequiredService<IAdminUIConfiguration>();
        // GetService is used because the override service is optional; null skips the override
        // step below.
        var mcpServerOverrideService = scope.ServiceProvider.GetService<IMcpServerOverrideService>();
        
        RegisterMcpServices(services, adminuiConfig);

        // Besides returning the tools, this records each tool's scope and resource type in
        // toolsPermissions, which the list filter reads later.
        var toolList = BuildToolList(adminuiConfig, toolsPermissions, preloadedTools);
        var resourceList = new List<McpServerResource>();
        var promptList = new List<McpServerPrompt>();

        if (mcpServerOverrideService != null)
        {
            // Each returned list replaces the original, so the override can add, drop or swap
            // items; resources and prompts start empty, so any entries come only from here.
            toolList = mcpServerOverrideService.OverrideTools(toolList);
            resourceList = mcpServerOverrideService.OverrideResources(resourceList);
            promptList = mcpServerOverrideService.OverridePrompts(promptList);
        }

        // Instructions are used as a composite format string: {0} becomes the UI URL and {1} the
        // authority URL.
        adminUiMcpOptions.Instructions = AddUrlsToInstructions(adminUiMcpOptions.Instructions, adminuiConfig.UIUrl, adminuiConfig.AuthorityUrl);

        // The same instance filled by BuildToolList is registered, so later consumers see the
        // recorded permission map.
        services.AddSingleton(toolsPermissions);

        var mcpBuilder = services.AddMcpServer(options =>
        {
            options.ServerInfo = new Implementation
            {
                Name = adminUiMcpOptions.Title,
                Title = adminUiMcpOptions.Title,
                Version = "1.0.0",
                Icons = GetMcpIcons(adminuiConfig.UIUrl),
                WebsiteUrl = adminuiConfig.UIUrl
            };
            options.ServerInstructions = adminUiMcpOptions.Instructions;

        }).WithRequestFilters(requestFilters =>
        {
            // The next handler runs first, so the filter receives the complete tool list and only
            // narrows result.Tools; tool calls themselves pass through untouched.
            requestFilters.AddListToolsFilter(next => async (context, cancellationToken) =>
            {
                var result = await next(context, cancellationToken);
                // Listing filtering logic here.
                result.Tools = GetAuthorizedMcpTools(result.Tools!, context, toolsPermissions, adminuiConfig);
                return result;
            });
        }).WithHttpTransport().WithTools(toolList).WithResources(resourceList).WithPrompts(promptList);

        return mcpBuilder;
    }

    private static void RegisterMcpServices(this IServiceCollection services, IAdminUIConfiguration adminuiConfig)
    {
        // Scoped, so each request scope gets its own instance.
        services.AddScoped<IUsersMcpToolInternal, UsersMcpToolInternal>();
        services.AddScoped<IRolesMcpToolInternal, RolesMcpToolInternal>();
        services.AddScoped<IClaimTypesMcpToolInternal, ClaimTypesMcpToolInternal>();
        
        // Both this registration and the audit tools in BuildToolList depend on the same non-blank
        // connection string, which keeps them in step.
        if (!string.IsNullOrWhiteSpace(adminuiConfig.AuditRecordsConnectionString))
            services.AddScoped<IAuditMcpToolInternal, AuditMcpToolInternal>();
    }

    private static List<McpServerTool> BuildToolList(IAdminUIConfiguration adminuiConfig, McpToolsPermissions toolsPermissions, List<McpServerTool>? preloadedTools)
    {
        var userMcpToolList = GetToolsForType<UsersMcpTools>();
        var roleMcpToolList = GetToolsForType<RolesMcpTools>();
        var claimTypeMcpToolList = GetToolsForType<ClaimTypesMcpTools>();

        // With role claims disabled, the three role-claim tools are removed by protocol name
        // before permissions are recorded, so they get no permission entries either.
        if (!adminuiConfig.FeatureFlagOptions.EnableRoleClaims)
            roleMcpToolList.RemoveAll(t => t.ProtocolTool.Name == "add_claim_to_role" || t.ProtocolTool.Name == "delete_claim_from_role" || t.ProtocolTool.Name == "edit_claim_in_role");

        var mcpOptions = adminuiConfig.McpOptions;
        toolsPermissions.AddUsersPermissionsRange(userMcpToolList, "user", mcpOptions);
        toolsPermissions.AddUsersPermissionsRange(roleMcpToolList, "role", mcpOptions);
        toolsPermissions.AddUsersPermissionsRange(claimTypeMcpToolList, "claimType", mcpOptions);
        
        // The preloaded list, when given, is extended in place and returned; its tools come first
        // and get no permission entries here.
        var toolList = preloadedTools ?? new List<McpServerTool>();
        toolList.AddRange(userMcpToolList);
        toolList.AddRange(roleMcpToolList);
        toolList.AddRange(claimTypeMcpToolList);

        if (!string.IsNullOrWhiteSpace(adminuiConfig.AuditRecordsConnectionString))
        {
            var auditMcpToolList = GetToolsForType<AuditMcpTools>();
            toolsPermissions.AddAuditPermissionsRange(auditMcpToolList, mcpOptions);
            toolList.AddRange(auditMcpToolList);
        }

        return toolList;
    }

    public static List<McpServerTool> GetToolsForType<
    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicMethods)] T>
        (McpServerToolCreateOptions? toolOptions = null)
    {
        var tools = new List<McpServerTool>();
        // GetMethods without binding flags returns public methods only, and inherit false means
        // only methods that carry the attribute themselves are picked.
        foreach (var method in typeof(T).GetMethods().Where(m =>
            m.GetCustomAttributes(typeof(McpServerToolAttribute), inherit: false).Any()
        ))
        {
            // The target factory builds a fresh T from the request's services whenever an instance
            // tool method is called, so tool classes can take scoped dependencies.
            var tool = McpServerTool.Create(method,
                r =>
                {
                    return CreateTarget(r.Services!, typeof(T));
                }
                , toolOptions ?? new McpServerToolCreateOptions()
            );
        
            tools.Add(tool);
        }
        return tools;
    }

    private static object CreateTarget(IServiceProvider services, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)] Type type)
    {
        ArgumentNullException.ThrowIfNull(services);

        // ActivatorUtilities fills constructor parameters from the provider, so the tool type
        // itself need not be registered.
        return ActivatorUtilities.CreateInstance(services, type);
    }

    private static List<Icon> GetMcpIcons(string? uiUrl)
    {
        return new List<Icon>{
            new Icon
            {
                // Trimming the trailing slash means a UI URL with or without one yields a single
                // slash before the assets path.
                Source = $"{uiUrl!.RemoveTrailingSlash()}/assets/img/logo-persimmon.png"
            }
        };
    }

    private static string AddUrlsToInstructions(string? instructions, string adminUiUrl = "", string authorityUrl = "")
    {
        // For example, "UI at {0}, login at {1}" with URLs a and b becomes "UI at a, login at b".
        var finalMCpInstructions = string.Format(instructions!, adminUiUrl, authorityUrl);
        return finalMCpInstructions;
    }

    /// <summary>
    /// Filters the provided MCP tools to include only those authorized for the current request scope.
    /// </summary>
    /// <param name="tools">The tools from the service container</param>
    /// <param name="context">The base context of the request</param>
    /// <param name="toolsPermissions">The tool permissions registry.</param>
    /// <param name="adminuiConfig">The configuration service.</param>
    /// <returns>A list of tools that have passed the <see cref="IsAuthorized"/> check and match the allowed scopes.</returns>
    public static List<ModelContextProtocol.Protocol.Tool> GetAuthorizedMcpTools(IList<ModelContextProtocol.Protocol.Tool> tools, RequestContext<ListToolsRequestParams> context, McpToolsPermissions toolsPermissions, IAdminUIConfiguration adminuiConfig)
    {
        var httpContextAccessor = context.Services?.GetRequiredService<IHttpContextAccessor>();

        IAuthorizationHandler authHandler;

        // The feature flag picks between a policy-enforcement handler and a claim-to-permission
        // handler; a new handler is built on every listing.
        if (adminuiConfig.FeatureFlagOptions.EnableEnforcerAuthorization)
        {
            authHandler = new EnforcerAuthorizationHandler(
                context.Services?.GetRequiredService<IPolicyEnforcementPoint>()!);
        }
        else
        {
            authHandler = new ClaimAuthorizationHandler(
                context.Services?.GetRequiredService<IMapClaimsToPermissions>()!,
                httpContextAccessor!,
                context.Services?.GetRequiredService<IProvideClaimsToPermissionsPolicy>()!);
        }

        // Uses the caller's client_id claim, or an empty string when there is no HTTP context or
        // no such claim.
        var singleClientApp = httpContextAccessor?.HttpContext?.User.Claims.FirstOrDefault(c => c.Type == "client_id")?.Value ?? string.Empty;

        // The scope lookup is awaited synchronously because this method is not async.
        var allowedScopes = context
            .Services?.GetRequiredService<ISharedClientService>()
            .GetScopes(singleClientApp)
            .GetAwaiter()
            .GetResult();

        // No scopes yields an empty listing rather than the full one.
        if (allowedScopes == null || !allowedScopes.Any())
        {
            return new List<ModelContextProtocol.Protocol.Tool>();
        }

        var authorizedTools = new List<ModelContextProtocol.Protocol.Tool>();
        foreach (var tool in tools)
        {
            // A tool is listed only if its registered scope is among the client's scopes and the
            // handler then authorizes it; the scope test comes first, so the handler is not
            // consulted for out-of-scope tools.
            var toolScope = toolsPermissions.GetScope(tool.Name);
            
            if (allowedScopes.Contains(toolScope))
            {
                if (IsAuthorized(tool, toolsPermissions, authHandler).GetAwaiter().GetResult())
                {
                    authorizedTools.Add(tool);
                }
            }
        }

        return authorizedTools;
    }

    /// <summary>
    /// Determines if the authenticated user has the necessary permissions to execute a specific MCP tool.
    /// </summary>
    /// <param name="tool">The tool being checked.</param>
    /// <param name="toolsPermissions">The permission registry.</param>
    /// <param name="authHandler">The authorization service.</param>
    /// <returns>True if authorized; otherwise, false.</returns>
    private static async Task<bool> IsAuthorized(Tool tool, McpToolsPermissions toolsPermissions, IAuthorizationHandler authHandler)
    {
        // The resource type is looked up by tool name in the registry filled during BuildToolList.
        var r = toolsPermissions.GetResourceType(tool.Name);
        IAuthorizationResult result;
        // Hints are tested in a fixed order: read-only beats destructive, and destructive beats
        // idempotent. A tool marked both destructive and idempotent is therefore checked with
        // CanDelete, and one with none of these hints is checked as a create.
        if (tool.Annotations?.ReadOnlyHint == true)
        {
            result = await authHandler.CanView(r);
        }
        else if (tool.Annotations?.DestructiveHint == true)
        {
            result = await authHandler.CanDelete(r);
        }
        else if (tool.Annotations?.IdempotentHint == true)
        {
            // Idempotent tools whose names contain "claim" in any case, such as
            // edit_claim_in_role, are checked with CanApplyClaim and an empty ClaimDto; other
            // idempotent tools use CanUpdate.
            if (tool.Name.Contains("claim", StringComparison.OrdinalIgnoreCase))
            {
                result = await authHandler.CanApplyClaim(r, new ClaimDto());
            }
            else
            {
                result = await authHandler.CanUpdate(r);
            }
        }
        else
        {
            result = await authHandler.CanCreate(r);
        }

        return result.IsAuthorized;
    }

    public static void UseMcpAuthorization(this IApplicationBuilder app)
    {
        app.Use(async (context, next) =>
        {
            // The license service is resolved from each request's services.
            var licensingValidationService = context.RequestServices.GetRequiredService<ILicenseValidationService>();

            // Prevent invalid license users using the UI which could be cached
            if (context.Request.Path == "/")
            {
                if (licensingValidationService != null)
                {
                    // A root-path request is redirected unless at least one of the three edition
                    // checks passes.
                    if (!licensingValidationService.IsUnEditionLicensed(true) &&
                        !licensingValidationService.IsProLicensed(true) &&
                        !licensingValidationService.IsEnterpriseLicensed())
                    {
                        // Send them back to the login page. This page will show the license expiry dialog.
                        context.Response.Redirect("/Login");
                        // Returning without calling next ends the pipeline with the redirect
                        // response.
                        return;
                    }
                }
            }

            // When DotnetLoginEnabled is false, next is never called, so every request ends here
            // with whatever response has been set.
            if(AdminUiAuthorization.DotnetLoginEnabled)
                await next(context);
        });
    }
}
