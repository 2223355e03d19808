/*
 * Reads and saves bootstrap configuration; a save returns an IdentityResult with success or
 * errors.
 */
using GalviZa.Manager.BusinessLogic.Entities.Configuration.Bootstrap;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap;

public interface IBootstrapConfigurationStore
{
    Task<BootstrapConfiguration> GetBootstrapConfiguration();
    Task<IdentityResult> UpdateBootstrapConfiguration(BootstrapConfiguration configuration);
}
