/*
 * Seeds the identity store at start-up. When bootstrap is enabled and the claim-type store is
 * empty, it bulk-creates the standard OpenID Connect claim types. It then adds the openid and
 * profile identity resources to the configuration context unless resources with those names
 * already exist. Both resources are built as app entities from the library's OpenId and Profile
 * defaults, marked non-editable, and converted into an IdentityServer entity plus an extended
 * record. Initialize adds them to the tracked context without calling SaveChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerMappers;
using GalviZa.Manager.BusinessLogic.Mappers;
using IdentityServer4.Models;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;
using Profile = IdentityServer4.Models.IdentityResources.Profile;
using OpenId = IdentityServer4.Models.IdentityResources.OpenId;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap.IdentityServer
{
    public class IdentityServerOpenIdConnectBootstrap : IOpenIdConnectBootstrap
    {
        private readonly IdentityServerAllConfigurationDbContext allConfigurationDbContext;
        private readonly ILookupNormalizer normalizer;
        private readonly IAdminUIConfiguration adminUiConfiguration;
        private readonly ISSOClaimTypeStore claimTypeStore;

        /// <summary>
        /// The claim-type store is taken from the factory once, here, and is reused by every
        /// Initialize call.
        /// </summary>
        public IdentityServerOpenIdConnectBootstrap(ISSOStoreFactory storeFactory, 
            IdentityServerAllConfigurationDbContext allConfigurationContext, 
            ILookupNormalizer normalizer, 
            IAdminUIConfiguration adminUiConfiguration)
        {
            ArgumentNullException.ThrowIfNull(storeFactory, nameof(storeFactory));

            claimTypeStore = storeFactory.CreateClaimTypeStore();
            allConfigurationDbContext =
                allConfigurationContext ?? throw new ArgumentNullException(nameof(allConfigurationContext));
            this.normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            this.adminUiConfiguration = adminUiConfiguration ?? throw new ArgumentNullException(nameof(adminUiConfiguration));
        }

        public async Task Initialize()
        {
            // Each property reads from a new OpenId instance, so the resource mirrors the
            // library's openid defaults; the Id is a fresh GUID string.
            var openIdConnect = new IdentityServerIdentityResource
            {
                Id = Guid.NewGuid().ToString(),
                Name = new OpenId().Name,
                DisplayName = new OpenId().DisplayName,
                Description = new OpenId().Description,
                Required = new OpenId().Required,
                Emphasize = new OpenId().Emphasize,
                Enabled = new OpenId().Enabled,
                ShowInDiscoveryDocument = new OpenId().ShowInDiscoveryDocument,
                UserClaims = new OpenId().UserClaims,
            };

            var openIdEntity = openIdConnect.ToIdentityServerEntity();
            // Non-editable is set on the converted entity after ToIdentityServerEntity, rather
            // than on the model as the profile resource does.
            openIdEntity.NonEditable = true;

            var profile = new IdentityServerIdentityResource
            {
                Id = Guid.NewGuid().ToString(),
                Name = new Profile().Name,
                DisplayName = new Profile().DisplayName,
                Description = new Profile().Description,
                Required = new Profile().Required,
                Emphasize = new Profile().Emphasize,
                Enabled = new Profile().Enabled,
                ShowInDiscoveryDocument = new Profile().ShowInDiscoveryDocument,
                UserClaims = new Profile().UserClaims,
                NonEditable = true
            };

            // With DisableBootstrap set, claim types are not seeded, but the two identity
            // resources below are still added.
            if (!adminUiConfiguration.DisableBootstrap)
            {
                IEnumerable<ISSOClaimType> claimTypes = await claimTypeStore.GetAllClaimTypes();
                // Seeding happens only when no claim type exists at all; if even one is present,
                // none of the standard ones are added, so a partly filled store stays as it is.
                if (!claimTypes.Any())
                {
                    // The names are the standard OpenID Connect claims; each is reserved, optional
                    // and a string unless a type is given, as for the two verified flags (Boolean)
                    // and birthdate (Date).
                    var claimTypesToCreate = new List<ISSOClaimType>
                    {
                        CreateClaimType("sub", "Subject"),
                        CreateClaimType("name", "Name"),
                        CreateClaimType("given_name", "Given Name"),
                        CreateClaimType("family_name", "Family Name"),
                        CreateClaimType("middle_name", "Middle Name"),
                        CreateClaimType("nickname", "Nickname"),
                        CreateClaimType("preferred_username", "Preferred Username"),
                        CreateClaimType("profile", "Profile"),
                        CreateClaimType("picture", "Picture"),
                        CreateClaimType("website", "Website"),
                        CreateClaimType("email", "Email"),
                        CreateClaimType("email_verified", "Email Verified", type: GalviZaClaimValueType.Boolean),
                        CreateClaimType("gender", "Gender"),
                        CreateClaimType("birthdate", "Birthdate", type: GalviZaClaimValueType.Date),
                        CreateClaimType("zoneinfo", "Zone Info"),
                        CreateClaimType("locale", "Locale"),
                        CreateClaimType("phone_number", "Phone Number"),
                        CreateClaimType("phone_number_verified", "Phone Number Verified", type: GalviZaClaimValueType.Boolean),
                        CreateClaimType("role", "Role"),
                    };
                    await claimTypeStore.BulkCreateClaimTypes(claimTypesToCreate);
                }
            }

            // The lookup by name keeps reruns from duplicating: once an openid row exists, neither
            // it nor its extended record is added again.
            if (!allConfigurationDbContext.IdentityResources.Any(x => x.Name == openIdEntity.Name))
            {
                allConfigurationDbContext.IdentityResources.Add(openIdEntity);
                // The extended record is built with the injected normalizer, whereas the claim
                // types use their own upper-invariant normalizer.
                allConfigurationDbContext.ExtendedIdentityResources.Add(openIdConnect.ToExtendedIdentityResource(normalizer));
            }

            if (!allConfigurationDbContext.IdentityResources.Any(x => x.Name == profile.Name))
            {
                allConfigurationDbContext.IdentityResources.Add(profile.ToIdentityServerEntity());
                allConfigurationDbContext.ExtendedIdentityResources.Add(profile.ToExtendedIdentityResource(normalizer));
            }
        }

        /// <summary>
        /// Builds one reserved, not-required claim type whose NormalizedName is the upper-invariant
        /// form of the name, so for example "given_name" becomes "GIVEN_NAME".
        /// </summary>
        private static SSOClaimType CreateClaimType(string name, string displayName, string description = null, GalviZaClaimValueType type = GalviZaClaimValueType.String)
        {
            var lookupNormalizer = new UpperInvariantLookupNormalizer();

            return new SSOClaimType
            {
                Name = name,
                DisplayName = displayName,
                NormalizedName = lookupNormalizer.NormalizeName(name),
                Description = description,
                ValueType = type.ToSSOClaimValueType(),
                IsRequired = false,
                IsReserved = true
            };
        }
    }
}
