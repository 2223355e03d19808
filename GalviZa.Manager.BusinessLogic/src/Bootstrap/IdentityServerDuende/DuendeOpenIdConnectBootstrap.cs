/*
 * Seeds the standard "openid" and "profile" identity resources into the Duende configuration
 * context when they are absent. The constructor's claim-type store call runs only for its side
 * effect. Initialize builds each resource from Duende's IdentityResources definitions. It converts
 * each one to a Duende entity and to an extended record normalized with the lookup normalizer, and
 * adds both only if no resource of that name exists yet.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;
using Duende.IdentityServer.Models;

namespace GalviZa.Manager.BusinessLogic.Bootstrap.IdentityServerDuende;

public class DuendeOpenIdConnectBootstrap : IOpenIdConnectBootstrap
{
    private readonly DuendeAllConfigurationDbContext allConfigurationDbContext;
    private readonly ILookupNormalizer normalizer;

    public DuendeOpenIdConnectBootstrap(ISSOStoreFactory storeFactory,
        DuendeAllConfigurationDbContext allConfigurationDbContext,
        ILookupNormalizer normalizer
    )
    {
        // storeFactory is checked first because the next statement dereferences it. The other two
        // arguments are checked only after the claim-type store has been created.
        ArgumentNullException.ThrowIfNull(storeFactory);

        //This is not used, but it fires some code that rebuilds Claim Types if they are missing. This is important to ensure the system is usable 
        storeFactory.CreateClaimTypeStore();
        this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
    }

    /// <summary>
    /// AddAsync only marks entities as added on the context, so they reach the database when that
    /// context's changes are saved.
    /// </summary>
    public async Task Initialize()
    {
       

        //Duende Open Id Connect needs an IdentityResource in the database.
        var openIdScope = new IdentityResources.OpenId();
        // Ids are fresh Guids on every run, so duplicates are prevented by the name checks below
        // and not by Id.
        DuendeIdentityResource openId = new DuendeIdentityResource
        {
            Id = Guid.NewGuid().ToString(), 
            Name = openIdScope.Name,
            DisplayName = openIdScope.DisplayName,
            Description = openIdScope.Description,
            Required = openIdScope.Required,
            Emphasize = openIdScope.Emphasize,
            Enabled = openIdScope.Enabled,
            ShowInDiscoveryDocument = openIdScope.ShowInDiscoveryDocument,
            UserClaims = openIdScope.UserClaims
            
        };


        //this is so that the openid scope cannot be removed
        var openIdEntity = openId.ToDuendeEntity();
        // For openid the flag is set on the converted entity, whereas profile sets NonEditable on
        // the model before conversion.
        openIdEntity.NonEditable = true;

        var profileScope = new IdentityResources.Profile();
        DuendeIdentityResource profile = new DuendeIdentityResource
        {
            Id = Guid.NewGuid().ToString(), 
            Name = profileScope.Name,
            DisplayName = profileScope.DisplayName,
            Description = profileScope.Description,
            Required = profileScope.Required,
            Emphasize = profileScope.Emphasize,
            Enabled = profileScope.Enabled,
            ShowInDiscoveryDocument = profileScope.ShowInDiscoveryDocument,
            UserClaims = profileScope.UserClaims,
            NonEditable = true
        };


        // The check matches on Name only. For example, if "openid" already exists but "profile"
        // does not, only the profile entity and its extended record are added.
        if (!allConfigurationDbContext.IdentityResources.Any(x => x.Name == openIdEntity.Name))
        {
            // The Duende entity and its extended record are added as a pair so the two tables stay
            // in step for this resource.
            await allConfigurationDbContext.IdentityResources.AddAsync(openIdEntity); 
            await allConfigurationDbContext.ExtendedIdentityResources.AddAsync(openId.ToExtendedIdentityResource(normalizer));
        }
        if (!allConfigurationDbContext.IdentityResources.Any(x => x.Name == profile.Name))
        {
            // Profile is converted inline because its NonEditable flag was already set on the
            // model.
            await allConfigurationDbContext.IdentityResources.AddAsync(profile.ToDuendeEntity());
            await allConfigurationDbContext.ExtendedIdentityResources.AddAsync(profile.ToExtendedIdentityResource(normalizer));
        }
    }
}
