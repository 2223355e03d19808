/*
 * Turns a wizard-entered generic client description into a Duende client entity. Shared identity
 * fields are copied first, then a switch on the client type picks the grant types, secrets,
 * redirect URIs and flow flags. Each collection is copied into a new HashSet, so duplicate entries
 * in the input collapse into one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Constants;
using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Entities;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Models.Clients;
namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;

public class DuendeGenericClientMapper : IMapper<NewGenericWizardClient, Client>
{
    /// <summary>
    /// Returns null for null input. Otherwise it builds one new client per call and keeps no state
    /// between calls.
    /// </summary>
    public Client Map(NewGenericWizardClient input)
    {
        if (input == null)
        {
            return null;
        }

        // Every type starts as an oidc client. Only the Saml2P and WsFederation branches replace
        // ProtocolType later.
        var target = new DuendeClient(input.ClientType)
        {
            ClientId = input.ClientId,
            ClientName = input.ClientName,
            ClientUri = input.ClientUri,
            LogoUri = input.LogoUri,
            Description = input.Description,
            ProtocolType = "oidc",
            RequireConsent = input.RequireConsent,
        };

        // A null scope list yields an empty set rather than null, and duplicates such as two
        // "openid" entries become one.
        target.AllowedScopes = new HashSet<string>(input.AllowedScopes ?? new List<string>() );

        // Each branch sets only what its flow needs. Properties a branch leaves alone keep
        // whatever value the DuendeClient constructor gave them.
        switch (input.ClientType)
        {
            case GenericClientType.ImplicitWa:
                target.AllowedGrantTypes = GrantTypes.Implicit.ToList();
                target.AllowAccessTokensViaBrowser = true;
                target.AllowOfflineAccess = false;
          
                target.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>() );
                target.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>() );
                target.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>() );
                break;
            case GenericClientType.Hybrid:
                target.AllowedGrantTypes = GrantTypes.Hybrid.ToList();
                // Unlike the URI lists, Secrets is not defaulted, so a null Secrets makes the
                // HashSet constructor throw ArgumentNullException. The same holds in every branch
                // that copies secrets.
                target.ClientSecrets = new HashSet<Secret>(input.Secrets);
                target.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>() );
                target.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>() );
                target.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>() );
                break;
            case GenericClientType.Machine2Machine:
                target.AllowedGrantTypes = GrantTypes.ClientCredentials.ToList();
                target.ClientSecrets = new HashSet<Secret>(input.Secrets);
                break;
            case GenericClientType.Ciba:
                target.AllowedGrantTypes = GrantTypes.CIBA.ToList();
                target.ClientSecrets = new HashSet<Secret>(input.Secrets);
                // Both CIBA timing values are passed through unchanged, with no range checks here.
                target.CibaLifetime = input.CibaLifetime;
                target.PollingInterval = input.PollingInterval;
                break;
            // Uses the hybrid grant like Hybrid but requires PKCE and a secret. It copies only the
            // redirect URIs, so the post-logout and CORS lists are not set.
            case GenericClientType.HybridPkce:
                target.AllowedGrantTypes = GrantTypes.Hybrid.ToList();
                target.ClientSecrets = new HashSet<Secret>(input.Secrets);
                target.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>() );
                target.RequirePkce = true;
                target.RequireClientSecret = true;
                break;
            case GenericClientType.CodeWa:
                target.AllowedGrantTypes = GrantTypes.Code.ToList();
                target.ClientSecrets = new HashSet<Secret>(input.Secrets);
                target.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>() );
                target.RequirePkce = true;
                target.RequireClientSecret = true;
                break;
            // This branch sets grant types only. No secrets or URIs are copied.
            case GenericClientType.Device:
                target.AllowedGrantTypes = GrantTypes.DeviceFlow.ToList();
                break;
            // Only the protocol changes here. No grant types or URIs are copied for SAML clients.
            case GenericClientType.Saml2P:
                target.ProtocolType = "saml2p";
                break;
            case GenericClientType.WsFederation:
                target.ProtocolType = "wsfed";
                target.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>() );
                break;
            // Public browser client with no secret. PKCE is required, plain-text PKCE is refused,
            // and access tokens are not passed through the browser.
            case GenericClientType.SpaWa:
                target.AllowedGrantTypes = GrantTypes.Code.ToList();
                target.AllowPlainTextPkce = false;
                target.RequireClientSecret = false;
                // Thirty minutes in seconds: 30 × 60 = 1800.
                target.AccessTokenLifetime = (int)TimeSpan.FromMinutes(30).TotalSeconds;
                target.AllowAccessTokensViaBrowser = false;
                target.AllowOfflineAccess = false;
                target.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>() );
                target.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>() );
                target.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>() );
                target.RequirePkce = true;
                break;
            case GenericClientType.DeviceFlow:
                target.AllowedGrantTypes = GrantTypes.Code.ToList();
                target.ClientSecrets = new HashSet<Secret>(input.Secrets);
                target.RedirectUris = new HashSet<string>(input.RedirectUris ?? new List<string>() );
                target.PostLogoutRedirectUris = new HashSet<string>(input.PostLogoutRedirectUris ?? new List<string>() );
                target.AllowedCorsOrigins = new HashSet<string>(input.AllowedCorsOrigins ?? new List<string>() );
                target.RequirePkce = true;
                break;
            // Any enum value without a branch throws instead of returning a half-configured
            // client.
            default:
                throw new ArgumentOutOfRangeException();
        }

       return target;
    }
}
