/*
 * Seeds an identity server's configuration with the standard OpenID "openid" and "profile"
 * identity resources and, unless bootstrapping is disabled, a set of reserved standard claim
 * types. The constructor gets a claim type store from the store factory and keeps the
 * configuration DbContext, a lookup normalizer and the admin UI configuration. Initialize builds
 * both resources from Duende's built-in models and creates claim types only when the store holds
 * none. It adds each resource, with its extended record, only when no resource of that name
 * exists. The resources are only added to the context and not saved here, so they persist only
 * once changes are saved on that context.
 */
using Microsoft.AspNetCore.Identity;
using Duende.IdentityServer.EntityFramework.Entities;
using GalviZa.Identity;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServerDuende;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;
using GalviZa.Manager.BusinessLogic.Mappers;
using Cydetra.CustomIdentity.Interfaces;
using IdentityResource = Duende.IdentityServer.Models.IdentityResource;
using ApiResource = Duende.IdentityServer.Models.ApiResource;
using ApiScope = Duende.IdentityServer.Models.ApiScope;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap.IdentityServerDuende
{
    public class DuendeOpenIdConnectBootstrap : IOpenIdConnectBootstrap
    {
        private readonly DuendeAllConfigurationDbContext allConfigurationDbContext;
        private readonly ILookupNormalizer normalizer;
        private readonly IAdminUIConfiguration adminUIConfiguration;
        private readonly ISSOClaimTypeStore claimTypeStore;

        public DuendeOpenIdConnectBootstrap(
            ISSOStoreFactory storeFactory,
            DuendeAllConfigurationDbContext allConfigurationContext,
            ILookupNormalizer normalizer,
            IAdminUIConfiguration adminUIConfiguration)
        {
            // The factory is used at once to create the claim type store rather than kept, so it
            // is null-checked before the call instead of with the other arguments.
            ArgumentNullException.ThrowIfNull(storeFactory, nameof(storeFactory));
            this.claimTypeStore = storeFactory.CreateClaimTypeStore();

            this.allConfigurationDbContext = allConfigurationContext ?? throw new ArgumentNullException(nameof(allConfigurationContext));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.adminUIConfiguration = adminUIConfiguration ?? throw new ArgumentNullException(nameof(adminUIConfiguration));
        }

        public async Task Initialize()
        {
            // Duende's built-in model supplies the name, display text, flags and user claims. The
            // Guid id is new on every call, but the name check further down keeps a second run
            // from adding a duplicate.
            var openIdDuende  = new global::Duende.IdentityServer.Models.IdentityResources.OpenId();
            var openId    = new DuendeIdentityResource
            {
                Id = Guid.NewGuid().ToString(),
                Name = openIdDuende.Name,
                DisplayName = openIdDuende.DisplayName,
                Description = openIdDuende.Description,
                Required = openIdDuende.Required,
                Emphasize = openIdDuende.Emphasize,
                Enabled = openIdDuende.Enabled,
                ShowInDiscoveryDocument = openIdDuende.ShowInDiscoveryDocument,
                UserClaims = openIdDuende.UserClaims
            };
            var openIdEntityDuende = openId.ToDuendeEntity();
            // The openid resource is flagged non-editable on the mapped entity, while the profile
            // resource sets the flag on its model instead.
            openIdEntityDuende.NonEditable = true;

            var profileDuende = new global::Duende.IdentityServer.Models.IdentityResources.Profile();
            var profile    = new DuendeIdentityResource
            {
                Id = Guid.NewGuid().ToString(),
                Name = profileDuende.Name,
                DisplayName = profileDuende.DisplayName,
                Description = profileDuende.Description,
                Required = profileDuende.Required,
                Emphasize = profileDuende.Emphasize,
                Enabled = profileDuende.Enabled,
                ShowInDiscoveryDocument = profileDuende.ShowInDiscoveryDocument,
                UserClaims = profileDuende.UserClaims,
                NonEditable = true
            };

            // This flag skips only the claim type seeding. The identity resources below are still
            // added when it is set.
            if (!adminUIConfiguration.DisableBootstrap)
            {
                // Seeding is all-or-nothing: even one existing claim type skips all 19, so
                // rerunning never duplicates them, but deleted ones are not restored.
                if (!(await claimTypeStore.GetAllClaimTypes()).Any())
                {
                    // email_verified and phone_number_verified are Boolean and birthdate is Date.
                    // All the others, including role, are String, and every one has a null
                    // description.
                    var claimTypesToCreate = new List<ISSOClaimType>
                    {
                        CreateClaimType("sub", "Subject", null, GalviZaClaimValueType.String),
                        CreateClaimType("name", "Name", null, GalviZaClaimValueType.String),
                        CreateClaimType("given_name", "Given Name", null, GalviZaClaimValueType.String),
                        CreateClaimType("family_name", "Family Name", null, GalviZaClaimValueType.String),
                        CreateClaimType("middle_name", "Middle Name", null, GalviZaClaimValueType.String),
                        CreateClaimType("nickname", "Nickname", null, GalviZaClaimValueType.String),
                        CreateClaimType("preferred_username", "Preferred Username", null, GalviZaClaimValueType.String),
                        CreateClaimType("profile", "Profile", null, GalviZaClaimValueType.String),
                        CreateClaimType("picture", "Picture", null, GalviZaClaimValueType.String),
                        CreateClaimType("website", "Website", null, GalviZaClaimValueType.String),
                        CreateClaimType("email", "Email", null, GalviZaClaimValueType.String),
                        CreateClaimType("email_verified", "Email Verified", null, GalviZaClaimValueType.Boolean),
                        CreateClaimType("gender", "Gender", null, GalviZaClaimValueType.String),
                        CreateClaimType("birthdate", "Birthdate", null, GalviZaClaimValueType.Date),
                        CreateClaimType("zoneinfo", "Zone Info", null, GalviZaClaimValueType.String),
                        CreateClaimType("locale", "Locale", null, GalviZaClaimValueType.String),
                        CreateClaimType("phone_number", "Phone Number", null, GalviZaClaimValueType.String),
                        CreateClaimType("phone_number_verified", "Phone Number Verified", null, GalviZaClaimValueType.Boolean),
                        CreateClaimType("role", "Role", null, GalviZaClaimValueType.String),
                    };

                    await claimTypeStore.BulkCreateClaimTypes(claimTypesToCreate);
                }
            }

            // The check queries stored rows by exact name, so entities added but not yet saved on
            // this context are not counted.
            if (!allConfigurationDbContext.IdentityResources.Any(x=> x.Name == openIdEntityDuende.Name))
            {
                allConfigurationDbContext.IdentityResources.Add(openIdEntityDuende);
                // Each Duende resource is paired with an extended record built from the same
                // model, using the injected normalizer.
                allConfigurationDbContext.ExtendedIdentityResources.Add(openId.ToExtendedIdentityResource(normalizer));
            }
            if (!allConfigurationDbContext.IdentityResources.Any(x=> x.Name == profile.Name))
            {
                allConfigurationDbContext.IdentityResources.Add(profile.ToDuendeEntity());
                // The profile model is mapped here, at insertion, while openid was mapped before
                // the check because its entity also supplies the name being compared.
                allConfigurationDbContext.ExtendedIdentityResources.Add(profile.ToExtendedIdentityResource(normalizer));
            }
        }

        /// <summary>
        /// Builds a reserved, optional claim type. The name is normalized with an upper-invariant
        /// normalizer, so "given_name" gives "GIVEN_NAME". A new normalizer is created because this
        /// static method cannot reach the injected one.
        /// </summary>
        private static SSOClaimType CreateClaimType(string name, string displayName, string description, GalviZaClaimValueType type)
        {
            var normalizer = new UpperInvariantLookupNormalizer();
            return new SSOClaimType
            {
                Name = name,
                DisplayName = displayName,
                NormalizedName = normalizer.NormalizeName(name),
                Description = description,
                ValueType = type.ToSSOClaimValueType(),
                IsRequired = false,
                IsReserved = true
            };
        }
    }
}
