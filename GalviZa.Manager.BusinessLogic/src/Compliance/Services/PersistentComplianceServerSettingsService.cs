using GalviZa.Manager.BusinessLogic.Compliance.Models;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Repository;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services;

/// <inheritdoc/>
/// <remarks>
/// The default rule set is stored as a key/value pair under the key <c>"compliance:server-default-ruleset"</c> in
/// the admin UI configuration store. The value is formatted as <c>"{ruleSetId}|{version}"</c>.
/// </remarks>
public class PersistentComplianceServerSettingsService<TClient>(
    IAdminUIConfigurationRepository configurationRepository,
    IComplianceRuleSetRegistry<TClient> registry) : IComplianceServerSettingsService
{
    private const string ServerDefaultKey = "compliance:server-default-ruleset";

    /// <inheritdoc/>
    public async Task<RuleSetRef?> GetServerDefault()
    {
        var entry = await configurationRepository.GetValue(ServerDefaultKey);
        // A missing entry or null value falls back to the built-in default, which may itself be
        // null.
        if (entry?.Value == null)
            return registry.GetBuiltInDefault();

        // The value is split at the first '|' only. For example, "a|b|c" gives ID "a" and version
        // "b|c". A value with no '|' falls back. The stored reference is not checked against the
        // registry.
        var parts = entry.Value.Split('|', 2);
        return parts.Length == 2 ? new RuleSetRef(parts[0], parts[1]) : registry.GetBuiltInDefault();
    }

    /// <inheritdoc/>
    public async Task SetServerDefault(RuleSetRef? ruleSetRef)
    {
        if (ruleSetRef is null)
        {
            // Deleting the entry makes reads return the built-in default again.
            await configurationRepository.DeleteEntry(ServerDefaultKey);
        }
        else
        {
            // This only round-trips if the ID contains no '|'.
            await configurationRepository.SetValue(ServerDefaultKey, $"{ruleSetRef.RuleSetId}|{ruleSetRef.Version}");
        }
    }
}
