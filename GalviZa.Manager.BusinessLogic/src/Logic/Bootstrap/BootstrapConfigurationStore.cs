/*
 * Keeps a single BootstrapConfiguration in the admin UI configuration repository under the key
 * "bootstrapconfig", stored as serialized text. Reading it the first time creates and saves a
 * default configuration, so later reads and updates find a stored value.
 */
using System;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Bootstrap;
using GalviZa.Manager.BusinessLogic.Repository;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap;

public class BootstrapConfigurationStore : IBootstrapConfigurationStore
{
    private readonly IAdminUIConfigurationRepository configurationRepository;
    private readonly ISerializer<BootstrapConfiguration> serializer;

    public BootstrapConfigurationStore(IAdminUIConfigurationRepository configurationRepository,
        ISerializer<BootstrapConfiguration> serializer)
    {
        this.configurationRepository =
            configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
    }

    public async Task<BootstrapConfiguration> GetBootstrapConfiguration()
    {
        var existingConfig = await this.configurationRepository.GetValue(key: "bootstrapconfig");
        // A stored value is deserialized as it is; only a missing entry leads to the default
        // below.
        if (existingConfig != null)
        {
            return serializer.Deserialize(existingConfig.Value);
        }

        var newConfiguration = new BootstrapConfiguration();

        // Saving the default makes the next call take the stored path; the SetValue result is not
        // checked here.
        await this.configurationRepository.SetValue(key: "bootstrapconfig",
            value: System.Text.Json.JsonSerializer.Serialize(newConfiguration));

        return newConfiguration;
    }

    public async Task<IdentityResult> UpdateBootstrapConfiguration(BootstrapConfiguration configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        var toStore = this.serializer.Serialize(configuration);

        // Overwrites whatever is stored under the same key and hands the repository's
        // IdentityResult back to the caller unchanged.
        return await this.configurationRepository.SetValue(key: "bootstrapconfig", value: toStore);
    }
}
