/*
 * Keeps the admin UI API scope's user claims in step with the access policy. The overridden
 * UpdateAdminUiScopeClaims receives the policy's claim types and adds the basic claims. It then
 * finds the API resource and the scope that share the configured name and saves the list on the
 * scope. A missing resource, a missing scope and a failed update each surface as
 * AccessPolicyStoreException.
 */
using GalviZa.Manager.Api.Policy;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Configuration;
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Repository;

namespace GalviZa.Manager.BusinessLogic.Stores;

public class DuendeAccessPolicyStore : AccessPolicyStore
{
    private readonly IApiResourceService apiResourceService;
    private readonly IAdminUIConfiguration configuration;

    public DuendeAccessPolicyStore(IAdminUIConfigurationRepository configurationRepository, ISerializer<AccessPolicyDefinition> serializer, TimeProvider timeProvider, 
        IApiResourceService apiResourceService, IAdminUIConfiguration configuration) : base(configurationRepository, serializer, timeProvider)
    {
        this.apiResourceService = apiResourceService ?? throw new ArgumentNullException(nameof(apiResourceService));
        this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    protected override async Task UpdateAdminUiScopeClaims(IEnumerable<string> claimTypes)
    {
        var adminUiApiName = configuration.AdminUICustomScopeName;
        var claimTypesList = claimTypes.ToList();

        // add basic admin ui claims
        claimTypesList.Add("role");
        // Role and name are always present. For input ["role", "department"], the saved list holds
        // role, department and name, each once after Distinct.
        claimTypesList.Add("name");

        // ensure that they are unique
        claimTypesList = claimTypesList.Distinct().ToList();

        // The API resource is only checked for existence; the scope is then looked up separately
        // under the same configured name.
        var apiResource = await apiResourceService.GetByApiResourceName(adminUiApiName);
        if (apiResource == null)
        {
            throw new AccessPolicyStoreException($"{adminUiApiName} api resource not found");
        }

        var apiScope = await apiResourceService.GetScopeByName(adminUiApiName);
        if (apiScope == null)
        {
            throw new AccessPolicyStoreException($"{adminUiApiName} scope not found");
        }

        // Replaces the scope's user claims wholesale, so claim types that are no longer passed in
        // are dropped.
        apiScope.UserClaims = claimTypesList;
        var result = await apiResourceService.UpdateScope(apiScope);
        if (result.Succeeded) return;

        // The failed result's text becomes the exception message.
        throw new AccessPolicyStoreException(result.ToString());
    }
}
