/*
 * Seeds the configuration store with the standard openid and profile identity resources, both
 * marked non-editable. Initialize copies each resource's fields from Duende's built-in model into
 * a DuendeIdentityResource. It then maps that to a Duende entity and to an extended record whose
 * names go through the injected ILookupNormalizer. Both are queued only when no identity resource
 * with that name exists yet. Nothing here calls SaveChanges, so the additions reach the database
 * only when the context is saved elsewhere.
 */
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Bootstrap;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Bootstrap.IdentityServerDuende;

public class DuendeOpenIdConnectBootstrap : IOpenIdConnectBootstrap
{
    private readonly DuendeAllConfigurationDbContext allConfigurationDbContext;
    private readonly ILookupNormalizer normalizer;

    public DuendeOpenIdConnectBootstrap(ISSOStoreFactory storeFactory,
        DuendeAllConfigurationDbContext allConfigurationDbContext,
        ILookupNormalizer normalizer)
    {
        // The factory is checked before the two injected dependencies, so a null factory fails
        // first.
        ArgumentNullException.ThrowIfNull(storeFactory);
        storeFactory.CreateClaimTypeStore();

        this.allConfigurationDbContext = allConfigurationDbContext ?? throw new ArgumentNullException(nameof(allConfigurationDbContext));
        this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
    }

    /// <summary>
    /// Pushes open id and profile scopes to DB
    /// </summary>
    public async Task Initialize()
    {
        // Duende's built-in openid resource supplies the name, display text, flags and claim list
        // copied below, so the seeded values follow the library's defaults.
        var openIdResource = new global::Duende.IdentityServer.Models.IdentityResources.OpenId();
        var openId = new DuendeIdentityResource
        {
            Id = Guid.NewGuid().ToString(),
            Name = openIdResource.Name,
            DisplayName = openIdResource.DisplayName,
            Description = openIdResource.Description,
            Required = openIdResource.Required,
            Emphasize = openIdResource.Emphasize,
            Enabled = openIdResource.Enabled,
            ShowInDiscoveryDocument = openIdResource.ShowInDiscoveryDocument,
            UserClaims = openIdResource.UserClaims
        };

        var openIdEntity = openId.ToDuendeEntity();
        // For openid, NonEditable is set on the mapped entity after conversion. For profile, it is
        // set on the model before conversion.
        openIdEntity.NonEditable = true;

        var profileResource = new global::Duende.IdentityServer.Models.IdentityResources.Profile();
        var profile = new DuendeIdentityResource
        {
            Id = Guid.NewGuid().ToString(),
            Name = profileResource.Name,
            DisplayName = profileResource.DisplayName,
            Description = profileResource.Description,
            Required = profileResource.Required,
            Emphasize = profileResource.Emphasize,
            Enabled = profileResource.Enabled,
            ShowInDiscoveryDocument = profileResource.ShowInDiscoveryDocument,
            UserClaims = profileResource.UserClaims,
            NonEditable = true
        };

        // The check queries by name only, so a second Initialize after a save adds nothing. The
        // fresh GUID from above is discarded in that case.
        if (!allConfigurationDbContext.IdentityResources.Any(x => x.Name == openIdEntity.Name))
        {
            await allConfigurationDbContext.IdentityResources.AddAsync(openIdEntity);
            await allConfigurationDbContext.ExtendedIdentityResources.AddAsync(openId.ToExtendedIdentityResource(this.normalizer));
        }

        // Profile has its own check, so either resource can be seeded while the other already
        // exists.
        if (!allConfigurationDbContext.IdentityResources.Any(x => x.Name == profile.Name))
        {
            await allConfigurationDbContext.IdentityResources.AddAsync(profile.ToDuendeEntity());
            await allConfigurationDbContext.ExtendedIdentityResources.AddAsync(profile.ToExtendedIdentityResource(this.normalizer));
        }
    }
}
