/*
 * Seeds a development database in three independent stages: identity data (roles, claim types and
 * users), IdentityServer configuration (API resources, identity resources and clients), and one
 * persisted consent grant. Every seed object is built in memory first, then each stage opens its
 * own context from the service provider and writes only when the tables it checks are empty. A
 * rerun against a populated database therefore adds nothing, and each stage decides on its own.
 * The grant stage depends on the first stage only through the fixed user Id and the client Id
 * string, not through anything read back from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using GalviZa.Manager.BusinessLogic.Logic.Mappers;
using IdentityServer4;
using IdentityServer4.EntityFramework.DbContexts;
using IdentityServer4.EntityFramework.Mappers;
using IdentityServer4.Models;
using IdentityServer4.Stores.Serialization;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using ApiResource = GalviZa.Manager.BusinessLogic.Entities.Services.ApiResource;
using Client = GalviZa.Manager.BusinessLogic.Entities.Services.Client;
using IdentityResource = GalviZa.Manager.BusinessLogic.Entities.Services.IdentityResource;
using Scope = GalviZa.Manager.BusinessLogic.Entities.Services.Scope;
using Secret = GalviZa.Manager.BusinessLogic.Entities.Services.Secret;

namespace GalviZa.Manager.Api
{
    /// <summary>
    /// Static holder with one public entry point; the two private helpers only build in-memory
    /// objects and never touch a context.
    /// </summary>
    public static class DevSeed
    {
        /// <summary>
        /// Runs the three stages in order: identity context, then the configuration and extended
        /// configuration contexts, then the grant context. A stage skipped because its tables hold
        /// data does not stop the later stages. If GetService finds no registration it returns
        /// null, and the first query on that context throws.
        /// </summary>
        public static void Seed(IServiceProvider provider)
        {
            // Upper-invariant normaliser handed to every ToExtended... mapper, matching the
            // ToUpperInvariant calls used for the NormalizedName fields in this method.
            var normaliser = new UpperInvariantLookupNormalizer();
            // Turns the consent object into the string stored in the grant's Data field.
            var pg = new PersistentGrantSerializer();

            // Each role sets NormalizedName with ToUpperInvariant, so the role name "Sales" is
            // stored with the normalised name "SALES".
            var engineering = new GalviZaRole("Software Developer")
            {
                NormalizedName = "Software Developer".ToUpperInvariant(),
                Description = "Software Developer within SampleOrg"
            };

            var web = new GalviZaRole("Web Designer")
            {
                NormalizedName = "Web Designer".ToUpperInvariant(),
                Description = "Web Designer within SampleOrg"
            };

            var it = new GalviZaRole("IT Administrator")
            {
                NormalizedName = "IT Administrator".ToUpperInvariant(),
                Description = "External IT Administrator"
            };

            var sales = new GalviZaRole("Sales")
            {
                NormalizedName = "Sales".ToUpperInvariant(),
                Description = "Sales Enquiries"
            };

            // Built by hand rather than through GenerateClaimType because this is the only claim
            // type marked Required; the helper always sets Required to false.
            var orgClaim = new GalviZaClaimType
            {
                Name = "organization",
                NormalizedName = "organization".ToUpperInvariant(),
                Description = "Name of Organization",
                ValueType = GalviZaClaimValueType.String,
                Required = true
            };

            // The seven optional claim types share one shape, so the helper fills in the
            // normalised name and Required = false; for example "locale" gets NormalizedName
            // "LOCALE".
            GalviZaClaimType nickname = GenerateClaimType("nickname", "Casual name of the End-User", GalviZaClaimValueType.String);
            GalviZaClaimType profile = GenerateClaimType("profile", "URL of the End-User's profile page", GalviZaClaimValueType.String);
            GalviZaClaimType picture = GenerateClaimType("picture", "URL of the End-User's profile picture", GalviZaClaimValueType.String);
            GalviZaClaimType website = GenerateClaimType("website", "URL of the End-User's Web page or blog", GalviZaClaimValueType.String);
            GalviZaClaimType gender = GenerateClaimType("gender", "End-User's gender", GalviZaClaimValueType.String);
            // Only birthdate uses the DateTime value type; the user claim that refers to it holds
            // a year-month-day string.
            GalviZaClaimType birthdate = GenerateClaimType("birthdate", "End-User's birthday", GalviZaClaimValueType.DateTime);
            GalviZaClaimType locale = GenerateClaimType("locale", "End-User's locale", GalviZaClaimValueType.String);

            // The only user given a fixed Id, because the persisted grant at the end of this
            // method names this Id as its subject; the other users get whatever Id their
            // constructor assigns.
            var jamieReed = new GalviZaUser("jamie.reed@sampleorg.example")
            {
                Id = "F732D5B7-A348-405C-A9E4-B536F80CA72D",
                NormalizedUserName = "jamie.reed@sampleorg.example".ToUpperInvariant(),
                Email = "jamie.reed@sampleorg.example",
                NormalizedEmail = "jamie.reed@sampleorg.example".ToUpperInvariant(),
                FirstName = "Jamie",
                LastName = "Reed",
                Roles =
                {
                    new GalviZaUserRole {RoleId = engineering.Id},
                },
                Claims =
                {
                    new GalviZaClaim {ClaimType = orgClaim.Name, ClaimValue = "SampleOrg"},
                    new GalviZaClaim {ClaimType = gender.Name, ClaimValue = "male"},
                    new GalviZaClaim {ClaimType = locale.Name, ClaimValue = "en-GB"},
                    new GalviZaClaim {ClaimType = birthdate.Name, ClaimValue = "1991-04-01"},
                    new GalviZaClaim {ClaimType = website.Name, ClaimValue = "https://www.jamiereed.example/"}
                },
                SecurityStamp = Guid.NewGuid().ToString(),
            };

            // Only this user is given a password hash; the other users are created with
            // PasswordHash left unset.
            var passwordHasher = new PasswordHasher<GalviZaUser>();
            // The hasher is given the user object along with the plain text, so the hash is
            // computed for this particular user instance.
            jamieReed.PasswordHash = passwordHasher.HashPassword(jamieReed, "Password123!");

            // Same shape as the first user but with no fixed Id and only three claims.
            var taylorHunt = new GalviZaUser("taylor.hunt@sampleorg.example")
            {
                NormalizedUserName = "taylor.hunt@sampleorg.example".ToUpperInvariant(),
                Email = "taylor.hunt@sampleorg.example",
                NormalizedEmail = "taylor.hunt@sampleorg.example".ToUpperInvariant(),
                FirstName = "Taylor",
                LastName = "Hunt",
                Roles =
                {
                    new GalviZaUserRole {RoleId = engineering.Id}
                },
                Claims =
                {
                    new GalviZaClaim {ClaimType = orgClaim.Name, ClaimValue = "SampleOrg"},
                    new GalviZaClaim {ClaimType = gender.Name, ClaimValue = "male"},
                    new GalviZaClaim {ClaimType = locale.Name, ClaimValue = "en-GB"},
                },
                SecurityStamp = Guid.NewGuid().ToString(),
            };

            // The only user linked to the web role; the IT and sales roles are saved below but no
            // seeded user is linked to them.
            var caseyMoore = new GalviZaUser("casey.moore@sampleorg.example")
            {
                NormalizedUserName = "casey.moore@sampleorg.example".ToUpperInvariant(),
                Email = "casey.moore@sampleorg.example",
                NormalizedEmail = "casey.moore@sampleorg.example".ToUpperInvariant(),
                FirstName = "Casey",
                LastName = "Moore",
                Roles =
                {
                    new GalviZaUserRole {RoleId = web.Id}
                },
                Claims =
                {
                    new GalviZaClaim {ClaimType = orgClaim.Name, ClaimValue = "SampleOrg"},
                    new GalviZaClaim {ClaimType = gender.Name, ClaimValue = "male"},
                    new GalviZaClaim {ClaimType = locale.Name, ClaimValue = "en-GB"},
                },
                SecurityStamp = Guid.NewGuid().ToString(),
            };

            // The context is disposed at the end of this block, before the configuration stage
            // opens its own contexts.
            using (var context = provider.GetService<GalviZaDbContext>())
            {
                // All three tables must be empty for the identity stage to run, so a database
                // holding even one role, user or claim type gets no identity seed at all.
                if (!context.Roles.Any() && !context.Users.Any() && !context.ClaimTypes.Any())
                {
                    // All four roles are added, including the two that no user refers to.
                    context.Roles.Add(engineering);
                    context.Roles.Add(it);
                    context.Roles.Add(sales);
                    context.Roles.Add(web);

                    // Claim types are added in the same unit of work as the users whose claims
                    // name them, so a single SaveChanges writes both.
                    context.ClaimTypes.Add(orgClaim);
                    context.ClaimTypes.Add(nickname);
                    context.ClaimTypes.Add(profile);
                    context.ClaimTypes.Add(picture);
                    context.ClaimTypes.Add(website);
                    context.ClaimTypes.Add(gender);
                    context.ClaimTypes.Add(birthdate);
                    context.ClaimTypes.Add(locale);

                    // Users added through GenerateUser get only the organisation claim and no role
                    // link.
                    context.Users.Add(jamieReed);
                    context.Users.Add(taylorHunt);
                    context.Users.Add(caseyMoore);
                    // GenerateUser is passed orgClaim.Name, which it stores as each claim's
                    // ClaimType.
                    context.Users.Add(GenerateUser("Morgan", "Price", orgClaim.Name));
                    context.Users.Add(GenerateUser("Riley", "Shaw", orgClaim.Name));
                    context.Users.Add(GenerateUser("Jordan", "Hale", orgClaim.Name));
                    context.Users.Add(GenerateUser("Avery", "Hale", orgClaim.Name));
                    context.Users.Add(GenerateUser("Drew", "Parker", orgClaim.Name));
                    context.Users.Add(GenerateUser("Drew", "Ellis", orgClaim.Name));
                    context.Users.Add(GenerateUser("Quinn", "Foster", orgClaim.Name));
                    context.Users.Add(GenerateUser("Rowan", "Foster", orgClaim.Name));
                    context.Users.Add(GenerateUser("Cameron", "Lane", orgClaim.Name));
                    context.Users.Add(GenerateUser("Hayden", "Cole", orgClaim.Name));
                    context.Users.Add(GenerateUser("Reese", "Barton", orgClaim.Name));
                    context.Users.Add(GenerateUser("Skyler", "Dunn", orgClaim.Name));
                    context.Users.Add(GenerateUser("Parker", "Wade", orgClaim.Name));
                    context.Users.Add(GenerateUser("Emerson", "Holt", orgClaim.Name));
                    context.Users.Add(GenerateUser("Finley", "Marsh", orgClaim.Name));

                    // One SaveChanges commits roles, claim types, users and their role and claim
                    // rows together.
                    context.SaveChanges();
                }
            }

            // Public resource with one read scope; tokens for that scope also ask for the nickname
            // claim.
            var apiResourcePublic = new ApiResource
            {
                Name = "public_api",
                DisplayName = "Public API",
                Description = "API for public facing applications",
                Enabled = true,
                Scopes = new List<Scope>
                {
                    new Scope
                    {
                        // Scope names are prefixed with the resource name, as they are on the
                        // private resource.
                        Name = "public_api.read",
                        DisplayName = "Public API - Read Only",
                        Description = "Read only access to data on public API",
                        UserClaims = new List<string>
                        {
                            nickname.Name
                        }
                    }
                }
            };

            // The organisation claim is listed at resource level, so it applies to both private
            // scopes, while the website claim is added only through the write scope.
            var apiResourcePrivate = new ApiResource
            {
                Name = "private_api",
                DisplayName = "Private API",
                Description = "API for internal applications",
                Enabled = true,
                UserClaims = new List<string>
                {
                    orgClaim.Name
                },
                ApiSecrets = new List<Secret>
                {
                    new Secret
                    {
                        // Sha512 from IdentityServer4 stores the Base64 of the hash, not the plain
                        // text; a caller presenting this shared secret is compared against that
                        // hash.
                        Type = IdentityServerConstants.SecretTypes.SharedSecret,
                        Value = "password".Sha512(),
                        Description = "Secret for token introspection"
                    }
                },
                Scopes = new List<Scope>
                {
                    new Scope
                    {
                        Name = "private_api.read",
                        DisplayName = "Private API - Read Only",
                        Description = "Read only access to data on private API"
                    },
                    new Scope
                    {
                        Name = "private_api.write",
                        DisplayName = "Private API - Write",
                        Description = "Write access to data on private API",
                        UserClaims = new List<string>
                        {
                            website.Name
                        }
                    }
                }
            };
            
            // Implicit client with its own redirect URIs; its scope list also names "role" and
            // "customAPI", which are not defined as resources anywhere in this method.
            var clientOidc = new Client
            {
                ClientId = "openIdConnectClient",
                ClientName = "Example Implicit Client Application",
                AllowedGrantTypes = GrantTypes.Implicit.ToList(),
                AllowedScopes = new List<string>
                {
                    IdentityServerConstants.StandardScopes.OpenId,
                    IdentityServerConstants.StandardScopes.Profile,
                    IdentityServerConstants.StandardScopes.Email,
                    "role",
                    "customAPI"
                },
                RedirectUris = new List<string>
                {
                    "https://localhost:44330/signin-oidc"
                },
                PostLogoutRedirectUris = new List<string>
                {
                    "https://localhost:44330"
                }
            };

            // Hybrid client with an empty scope list; its Id is reused as the client of the seeded
            // consent grant.
            var clientMvc = new Client
            {
                ClientId = "mvc_app",
                ClientName = "MVC Application",
                AllowedGrantTypes = GrantTypes.Hybrid.ToList(),
                AllowedScopes = new List<string>(),
                RedirectUris = new List<string>
                {
                    "https://google.com/"
                },
                ProtocolType = IdentityServerConstants.ProtocolTypes.OpenIdConnect,
                ClientSecrets = new List<Secret>
                {
                    new Secret
                    {
                        // Hashed with Sha256, whereas the private API secret above uses Sha512.
                        Type = IdentityServerConstants.SecretTypes.SharedSecret,
                        Value = "secret".Sha256()
                    }
                }
            };
            
             // Browser-based implicit client: AllowAccessTokensViaBrowser lets access tokens come
             // back through the browser, and the CORS origin lets script on that origin call the
             // server.
             var clientSpa = new Client
            {
                ClientId = "spa_app",
                ClientName = "SPA Application",
                AllowedGrantTypes = GrantTypes.Implicit.ToList(),
                AllowedScopes = new List<string>(),
                RedirectUris = new List<string>
                {
                    "https://google.com/"
                },
                AllowedCorsOrigins = new List<string> {"https://google.com"},
                AllowAccessTokensViaBrowser = true,
                ProtocolType = IdentityServerConstants.ProtocolTypes.OpenIdConnect
            };
            
            // The openid resource gets a fresh random Id on each run, unlike profileResource
            // below, which leaves its Id unset.
            var openid = new IdentityResource
            {
                Id = Guid.NewGuid().ToString(),
                Name = IdentityServerConstants.StandardScopes.OpenId,
                DisplayName = "Your user identifier",
                Required = true,
                NonEditable = true
            };
            
            // Emphasize set to true highlights this resource on the consent screen; NonEditable,
            // like on openid, is a flag of the GalviZa entity.
            var profileResource = new IdentityResource
            {
                Name = IdentityServerConstants.StandardScopes.Profile,
                DisplayName = "User profile",
                Description = "Your user profile information (first name, last name, etc.)",
                Emphasize = true,
                NonEditable = true
            };

            // Admin resource whose single scope has the same name as the resource.
            var adminApi = new ApiResource
            {
                Name = "admin_api",
                DisplayName = "Admin API",
                Description = "Access to the Admin UI backend API",
                Scopes = new List<Scope>
                {
                    new Scope
                    {
                        Name = "admin_api",
                        Description = "Admin API"
                    }
                },
                NonEditable = true
            };

            using(var context = provider.GetService<ConfigurationDbContext>())
            using (var extendedContext = provider.GetService<ExtendedConfigurationDbContext>())
            {
                // Only the standard configuration context is checked, so if it is empty but the
                // extended tables already hold rows, the extended tables still receive new rows.
                if(!context.ApiResources.Any() && !context.Clients.Any() && !context.IdentityResources.Any())
                {
                    context.IdentityResources.Add(openid.ToEntity());
                    context.IdentityResources.Add(profileResource.ToEntity());
                    
                    context.ApiResources.Add(apiResourcePrivate.ToDomain());
                    context.ApiResources.Add(apiResourcePublic.ToDomain());
                    context.ApiResources.Add(adminApi.ToDomain());

                    // Each extended row is built from the same in-memory object as its domain row
                    // and is normalised with the shared upper-invariant normaliser.
                    extendedContext.ExtendedApiResources.Add(apiResourcePrivate.ToExtendedApiResource(normaliser));
                    extendedContext.ExtendedApiResources.Add(apiResourcePublic.ToExtendedApiResource(normaliser));
                    extendedContext.ExtendedApiResources.Add(adminApi.ToExtendedApiResource(normaliser));

                    // Extended rows exist for both identity resources, mirroring the two
                    // IdentityServer rows added above.
                    extendedContext.ExtendedIdentityResources.Add(openid.ToExtendedIdentityResource(normaliser));
                    extendedContext.ExtendedIdentityResources.Add(profileResource.ToExtendedIdentityResource(normaliser));

                    // Clients follow the same pairing as resources: one row in each context per
                    // client.
                    context.Clients.Add(clientMvc.ToDomain());
                    context.Clients.Add(clientSpa.ToDomain());

                    extendedContext.ExtendedClients.Add(clientMvc.ToExtendedClient(normaliser));
                    extendedContext.ExtendedClients.Add(clientSpa.ToExtendedClient(normaliser));
                    
                    // The OIDC client is added after the other two but is saved by the same
                    // SaveChanges calls.
                    context.Clients.Add(clientOidc.ToDomain());
                    extendedContext.ExtendedClients.Add(clientOidc.ToExtendedClient(normaliser));
                    
                    // The two contexts are saved one after the other; each SaveChanges commits on
                    // its own, so the configuration rows are already written before the extended
                    // save runs.
                    context.SaveChanges();
                    extendedContext.SaveChanges();
                }
            }

            // Records a user_consent grant for the fixed-Id user and the hybrid client, covering
            // the openid and profile scopes; the Key is a new random Guid string.
            var existingGrant = new PersistedGrant
            {
                Key = Guid.NewGuid().ToString(),
                SubjectId = jamieReed.Id,
                ClientId = clientMvc.ClientId,
                Type = "user_consent",
                CreationTime = DateTime.UtcNow,
                Data = pg.Serialize(new Consent
                {
                    SubjectId = jamieReed.Id,
                    ClientId = clientMvc.ClientId,
                    CreationTime = DateTime.UtcNow,
                    Scopes = new List<string>{ "openid", "profile" }
                }),
            }; 

            // Runs whether or not the earlier stages wrote anything; it relies only on the fixed
            // user Id and the client Id string.
            using(var persistedGrantContext = provider.GetService<PersistedGrantDbContext>())
            {
                // Any existing grant of any type stops the insert, so at most one seeded grant is
                // ever written.
                if (!persistedGrantContext.PersistedGrants.Any())
                {
                    // ToEntity converts the IdentityServer model into the Entity Framework row for
                    // the grant store.
                    persistedGrantContext.PersistedGrants.Add(existingGrant.ToEntity());
                    persistedGrantContext.SaveChanges();
                }
            }
        }
        
        /// <summary>
        /// Builds a user whose user name and email both come from the two names, with one
        /// organisation claim and no roles or password hash.
        /// </summary>
        private static GalviZaUser GenerateUser(string firstname, string lastname, string orgClaimId)
        {
            // Lower-cases both parts and joins them with a dot before the fixed domain, so ("A",
            // "B") becomes "a.b@" plus the domain; two calls with the same pair would produce the
            // same user name.
            var username = firstname.ToLowerInvariant() + "." + lastname.ToLowerInvariant() + "@sampleorg.example";
            return new GalviZaUser(username)
            {
                NormalizedUserName = username.ToUpperInvariant(),
                Email = username,
                NormalizedEmail = username.ToUpperInvariant(),
                FirstName = firstname,
                LastName = lastname,
                Claims =
                {
                    new GalviZaClaim {ClaimType = orgClaimId, ClaimValue = "SampleOrg"}
                },
                SecurityStamp = Guid.NewGuid().ToString()
            };
        }

        /// <summary>
        /// Fills in an optional claim type, deriving NormalizedName from the type string so
        /// "website" becomes "WEBSITE".
        /// </summary>
        private static GalviZaClaimType GenerateClaimType(string type, string description, GalviZaClaimValueType valueType)
        {
            // Required is always false here, which is what separates these claim types from the
            // organisation claim type built by hand in Seed.
            return new GalviZaClaimType
            {
                Name = type,
                NormalizedName = type.ToUpperInvariant(),
                Description = description,
                ValueType = valueType,
                Required = false
            };
        }
    }
}
