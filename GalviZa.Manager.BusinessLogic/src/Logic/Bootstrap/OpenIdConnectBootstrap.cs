/*
 * Seeds the identity database with reserved standard claim types and the configuration database
 * with the openid and profile identity resources, each stored as a Duende entity paired with an
 * extended record. Initialize builds both resources from Duende's built-in definitions, adds claim
 * types only when the claim type table is empty, and adds each resource only when no identity
 * resource of that name exists, so it can run at every startup. Claim types are saved at once on
 * the identity context. The identity resources are only added to the configuration context, so
 * they persist when that context's SaveChanges is later called.
 */
using System.Linq;
using Duende.IdentityServer.EntityFramework.Entities;
using Duende.IdentityServer.EntityFramework.Mappers;
using Duende.IdentityServer.Models;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using Microsoft.AspNetCore.Identity;
using IdentityResource = GalviZa.Manager.BusinessLogic.Entities.Services.IdentityResource;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap
{
    public class OpenIdConnectBootstrap : IOpenIdConnectBootstrap
    {
        /// <summary>
        /// The identity context holds claim types, while the configuration context holds both the
        /// Duende identity resource entities and their extended counterparts.
        /// </summary>
        private readonly GalviZaDbContext identityContext;
        private readonly AllConfigurationDbContext allConfigurationDbContext;
        private readonly ILookupNormalizer normalizer;

        /// <summary>
        /// Each dependency is required; a null argument throws ArgumentNullException naming that
        /// parameter.
        /// </summary>
        public OpenIdConnectBootstrap(GalviZaDbContext identityContext, AllConfigurationDbContext allConfigurationContext, ILookupNormalizer normalizer)
        {
            this.identityContext = identityContext ?? throw new System.ArgumentNullException(nameof(identityContext));
            this.allConfigurationDbContext = allConfigurationContext ?? throw new System.ArgumentNullException(nameof(allConfigurationContext));
            this.normalizer = normalizer ?? throw new System.ArgumentNullException(nameof(normalizer));
        }

        public void Initialize()
        {
            var openidModel = new global::Duende.IdentityServer.Models.IdentityResources.OpenId();
            // Both resource models are built on every call with a fresh GUID id, even when the
            // name check below then leaves them unused.
            var openId = new IdentityResource
            {
                Id = System.Guid.NewGuid().ToString(),
                Name = openidModel.Name,
                DisplayName = openidModel.DisplayName,
                Description = openidModel.Description,
                Required = openidModel.Required,
                Emphasize = openidModel.Emphasize,
                Enabled = openidModel.Enabled,
                ShowInDiscoveryDocument = openidModel.ShowInDiscoveryDocument,
                UserClaims = openidModel.UserClaims
            };

            var openIdEntity = openId.ToEntity();
            // The flag is set on the mapped entity, after mapping, so it is what the stored openid
            // IdentityResource row carries.
            openIdEntity.NonEditable = true;

            var profileModel = new global::Duende.IdentityServer.Models.IdentityResources.Profile();
            var profile = new IdentityResource
            {
                Id = System.Guid.NewGuid().ToString(),
                Name = profileModel.Name,
                DisplayName = profileModel.DisplayName,
                Description = profileModel.Description,
                Required = profileModel.Required,
                Emphasize = profileModel.Emphasize,
                Enabled = profileModel.Enabled,
                ShowInDiscoveryDocument = profileModel.ShowInDiscoveryDocument,
                UserClaims = profileModel.UserClaims,
                NonEditable = true
            };

            // The check is all-or-nothing: if even one claim type row exists, none of the 19
            // standard types are added, including any that are missing.
            if (identityContext.ClaimTypes.Any() == false)
            {
                identityContext.ClaimTypes.Add(CreateClaimType("sub", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("name", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("given_name", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("family_name", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("middle_name", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("nickname", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("preferred_username", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("profile", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("picture", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("website", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("email", null, GalviZaClaimValueType.String));
                // Only email_verified and phone_number_verified are seeded as Boolean and
                // birthdate as Date; every other standard claim is a String.
                identityContext.ClaimTypes.Add(CreateClaimType("email_verified", null, GalviZaClaimValueType.Boolean));
                identityContext.ClaimTypes.Add(CreateClaimType("gender", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("birthdate", null, GalviZaClaimValueType.Date));
                identityContext.ClaimTypes.Add(CreateClaimType("zoneinfo", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("locale", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("phone_number", null, GalviZaClaimValueType.String));
                identityContext.ClaimTypes.Add(CreateClaimType("phone_number_verified", null, GalviZaClaimValueType.Boolean));
                identityContext.ClaimTypes.Add(CreateClaimType("role", null, GalviZaClaimValueType.String));

                // Saving here commits the claim types on their own, independent of the
                // configuration context changes below.
                identityContext.SaveChanges();
            }

            // The match is by name only, so an existing resource named like the openid model keeps
            // its stored settings. The extended record is added only together with the entity,
            // which keeps the two paired.
            if (allConfigurationDbContext.IdentityResources.Any(x => x.Name == openIdEntity.Name) == false)
            {
                allConfigurationDbContext.IdentityResources.Add(openIdEntity);
                allConfigurationDbContext.ExtendedIdentityResources.Add(openId.ToExtendedIdentityResource(normalizer));
            }
            if (allConfigurationDbContext.IdentityResources.Any(x => x.Name == profile.Name) == false)
            {
                // Unlike openid, profile is mapped inline, and its NonEditable was set on the
                // model before mapping rather than on the entity.
                allConfigurationDbContext.IdentityResources.Add(profile.ToEntity());
                allConfigurationDbContext.ExtendedIdentityResources.Add(profile.ToExtendedIdentityResource(normalizer));
            }
        }

        /// <summary>
        /// Builds a reserved, optional claim type with no description. The normalized name comes
        /// from a fresh UpperInvariantLookupNormalizer rather than the injected normalizer, for
        /// example "given_name" becomes "GIVEN_NAME".
        /// </summary>
        private static GalviZaClaimType CreateClaimType(string name, string description, GalviZaClaimValueType type)
        {
            var lookupNormalizer = new UpperInvariantLookupNormalizer();

            var claimType = new GalviZaClaimType
            {
                Name = name,
                NormalizedName = lookupNormalizer.NormalizeName(name),
                Description = description,
                ValueType = type,
                Required = false,
                Reserved = true
            };

            return claimType;
        }
    }
}
