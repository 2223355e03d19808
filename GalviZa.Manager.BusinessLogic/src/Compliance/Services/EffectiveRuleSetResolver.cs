/*
 * Decides which rule set a client is evaluated against and whether that choice is loaded in the
 * registry. The client's own selection wins, then the server default, then the registry's built-in
 * default. The chosen reference is then checked against the registry.
 */
using GalviZa.Manager.BusinessLogic.Compliance.Models;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services;

/// <inheritdoc/>
/// <remarks>
/// Resolution order:
/// <list type="number">
///   <item>Client-specific selection, if set.</item>
///   <item>Server-configured default rule set, if set.</item>
///   <item>Built-in registry default (hardcoded fallback).</item>
/// </list>
/// </remarks>
public class EffectiveRuleSetResolver<TClient>(
    IComplianceRuleSetRegistry<TClient> registry,
    ILogger<EffectiveRuleSetResolver<TClient>> logger) : IEffectiveRuleSetResolver
{
    /// <inheritdoc/>
    public Task<RuleSetSelectionState> ResolveAsync(RuleSetRef? clientSelection, RuleSetRef? serverDefaultSelection)
    {
        var effective = SelectEffective(clientSelection, serverDefaultSelection);

        // A null selection, meaning nothing was set at any level, is returned as a normal result
        // and is not flagged unavailable.
        if (effective is null || registry.Exists(effective))
        {
            return Task.FromResult(new RuleSetSelectionState()
            {
                ClientSelection = clientSelection,
                ServerDefaultSelection = serverDefaultSelection,
                EffectiveSelection = effective
            });
        }

        // The client fields are logged, with "[NULL]" when there is no client selection, even if
        // the missing reference came from the server or built-in default.
        logger.LogWarning(
            "Could not load client rule set {ruleSet}-{version}, defaulting to server default.",
            clientSelection?.RuleSetId ?? "[NULL]",
            clientSelection?.Version ?? "[NULL]");

        // No later fallback is tried: the effective selection is cleared and
        // HasUnavailableSelection is set so callers can see the chosen rule set is missing.
        return Task.FromResult(new RuleSetSelectionState()
        {
            ClientSelection = clientSelection,
            ServerDefaultSelection = serverDefaultSelection,
            EffectiveSelection = null,
            HasUnavailableSelection = true
        });
    }

    private RuleSetRef? SelectEffective(RuleSetRef? clientSelection, RuleSetRef? serverDefaultSelection)
    {
        // A client selection is returned even if unregistered, so a stale client choice does not
        // fall through to the server default.
        if (clientSelection is not null) return clientSelection;
        // Example: with client and server selections both null, the built-in default is used; it
        // is null unless the registry was given both an ID and a version.
        return serverDefaultSelection ?? registry.GetBuiltInDefault();
    }
}
