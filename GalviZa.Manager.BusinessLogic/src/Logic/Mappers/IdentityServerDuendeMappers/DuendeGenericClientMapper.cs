/*
 * Builds a Duende client from a generic wizard client description. Map returns null for null
 * input. Otherwise it fills the shared identity fields, marks the client as "oidc" and copies the
 * allowed scopes, then a switch on ClientType picks the grant types, secrets, URI lists and PKCE
 * flags for that type. Each list is copied into a new List, so the result shares no collection
 * with the input, and a client type with no case throws.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;

using System;
using System.Collections.Generic;
using System.Linq;
using Constants;
using Entities;
using Entities.Services;
using Interfaces.Mappers;
using GalviZa.Manager.BusinessLogic.Models.Clients;

public class DuendeGenericClientMapper : IMapper<NewGenericWizardClient, Client>
{
    public Client Map(NewGenericWizardClient input)
    {
        if (input == null)
        {
            return null;
        }

        // ProtocolType starts as "oidc" for every type; only the Saml and WsFed cases below
        // replace it.
        var identityServerClient = new DuendeClient(input.ClientType)
        {
            ClientId = input.ClientId,
            ClientName = input.ClientName,
            ClientUri = input.ClientUri,
            LogoUri = input.LogoUri,
            Description = input.Description,
            ProtocolType = "oidc",
            RequireConsent = input.RequireConsent,
        };

        // A null scope list becomes an empty list instead of a null property.
        identityServerClient.AllowedScopes = new List<string>(input.AllowedScopes ?? new List<string>());
        
        switch (input.ClientType)
        {
            // Implicit flow: tokens are sent through the browser and offline access (refresh
            // tokens) is turned off.
            case GenericClientType.LegacyClientSide :
                identityServerClient.AllowedGrantTypes = GrantTypes.Implicit.ToList();
                identityServerClient.AllowAccessTokensViaBrowser = true;
                identityServerClient.AllowOfflineAccess = false;
                identityServerClient.RedirectUris = new List<string>(input.RedirectUris ?? new List<string>());
                identityServerClient.PostLogoutRedirectUris = new List<string>(input.PostLogoutRedirectUris ?? new List<string>());
                identityServerClient.AllowedCorsOrigins = new List<string>(input.AllowedCorsOrigins ?? new List<string>());
                break;
            case GenericClientType.ServerSide:
                identityServerClient.AllowedGrantTypes = GrantTypes.Hybrid.ToList();
                // Secrets has no null fallback, unlike the URI lists, so a null Secrets makes the
                // List constructor throw ArgumentNullException here and in each case that copies
                // secrets.
                identityServerClient.ClientSecrets = new List<Secret>(input.Secrets);
                identityServerClient.RedirectUris = new List<string>(input.RedirectUris ?? new List<string>());
                identityServerClient.PostLogoutRedirectUris = new List<string>(input.PostLogoutRedirectUris ?? new List<string>());
                identityServerClient.AllowedCorsOrigins = new List<string>(input.AllowedCorsOrigins ?? new List<string>());
                break;
            case GenericClientType.Machine:
                identityServerClient.AllowedGrantTypes = GrantTypes.ClientCredentials.ToList();
                identityServerClient.ClientSecrets = new List<Secret>(input.Secrets);
                break;
            case GenericClientType.CIBAMachine:
                identityServerClient.AllowedGrantTypes = GrantTypes.CIBA.ToList();
                identityServerClient.ClientSecrets = new List<Secret>(input.Secrets);
                // The CIBA lifetime and polling interval are copied from the input unchanged.
                identityServerClient.CibaLifetime = input.CibaLifetime;
                identityServerClient.PollingInterval = input.PollingInterval;
                break;
            // Native uses the hybrid grant but still requires PKCE and a client secret, and sets
            // no post-logout or CORS lists.
            case GenericClientType.Native:
                identityServerClient.AllowedGrantTypes = GrantTypes.Hybrid.ToList();
                identityServerClient.ClientSecrets = new List<Secret>(input.Secrets);
                identityServerClient.RedirectUris = new List<string>(input.RedirectUris ?? new List<string>());
                identityServerClient.RequirePkce = true;
                identityServerClient.RequireClientSecret = true;
                break;
            case GenericClientType.NativePKCE:
                identityServerClient.AllowedGrantTypes = GrantTypes.Code.ToList();
                identityServerClient.ClientSecrets = new List<Secret>(input.Secrets);
                identityServerClient.RedirectUris = new List<string>(input.RedirectUris ?? new List<string>());
                identityServerClient.RequirePkce = true;
                identityServerClient.RequireClientSecret = true;
                break;
            // Only the grant type is set, so no secrets or URIs from the input reach a device
            // client.
            case GenericClientType.Device:
                identityServerClient.AllowedGrantTypes = GrantTypes.DeviceFlow.ToList();
                break;
            // Only the protocol changes; no grant types, secrets or URIs are copied for SAML.
            case GenericClientType.Saml:
                identityServerClient.ProtocolType = "saml2p";
                break;
            case GenericClientType.WsFed:
                identityServerClient.ProtocolType = "wsfed";
                // WS-Fed copies the redirect URIs only.
                identityServerClient.RedirectUris = new List<string>(input.RedirectUris ?? new List<string>());
                break;
            // Public browser client: authorization code with PKCE, no client secret, and
            // plain-text PKCE is refused.
            case GenericClientType.BrowserBased:
                identityServerClient.AllowedGrantTypes = GrantTypes.Code.ToList();

                identityServerClient.AllowPlainTextPkce = false;
                identityServerClient.RequireClientSecret = false;
                // 30 minutes gives 1800 seconds as the access token lifetime.
                identityServerClient.AccessTokenLifetime = (int)TimeSpan.FromMinutes(30).TotalSeconds;
                identityServerClient.AllowAccessTokensViaBrowser = false;
                identityServerClient.AllowOfflineAccess = false;
                identityServerClient.RedirectUris = new List<string>(input.RedirectUris ?? new List<string>());
                identityServerClient.PostLogoutRedirectUris = new List<string>(input.PostLogoutRedirectUris ?? new List<string>());
                identityServerClient.AllowedCorsOrigins = new List<string>(input.AllowedCorsOrigins ?? new List<string>());
                identityServerClient.RequirePkce = true;
                
                break;
            // Like BrowserBased, but confidential: secrets are copied and the token lifetime and
            // browser flags are left as they are.
            case GenericClientType.ServerSidePKCE:
                identityServerClient.AllowedGrantTypes = GrantTypes.Code.ToList();

                identityServerClient.ClientSecrets = new List<Secret>(input.Secrets);
                identityServerClient.RedirectUris = new List<string>(input.RedirectUris ?? new List<string>());
                identityServerClient.PostLogoutRedirectUris = new List<string>(input.PostLogoutRedirectUris ?? new List<string>());
                identityServerClient.AllowedCorsOrigins = new List<string>(input.AllowedCorsOrigins ?? new List<string>());
                identityServerClient.RequirePkce = true;
                break;
            default:
                // Raised for any ClientType value that has no case above.
                throw new ArgumentOutOfRangeException();
        }

        return identityServerClient;
    }
}
