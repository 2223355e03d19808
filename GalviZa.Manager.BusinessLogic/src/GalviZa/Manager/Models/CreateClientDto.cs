using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.Models
{
    /// <summary>
    /// What the console sends to create a client from a template (the client type); the SAML and
    /// WS-Federation forms derive from it.
    /// </summary>
    public class CreateClientDto
    {
        public GenericClientType ClientType { get; set; }
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string ClientUri { get; set; }
        public string LogoUri { get; set; }
        public string Description { get; set; }
        public bool RequireConsent { get; set; }
        public int? CibaLifetime { get; set; }
        public int? PollingInterval { get; set; }
        public List<string> RedirectUris { get; set; }
        public List<string> PostLogoutRedirectUris { get; set; }
        public List<string> AllowedScopes { get; set; }
        public List<string> AllowedCorsOrigins { get; set; }
        public List<CreateSecretDto> ClientSecrets { get; set; }
    }
}
