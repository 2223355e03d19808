/*
 * Checks identity-provider endpoints over HTTP. GetDiscoveryDoc fetches and parses an OpenID
 * Connect discovery document for an authority. ValidateMetadataAddress decides whether a URL
 * serves XML metadata containing an IDPSSODescriptor element. Both methods share the one
 * HttpClient created in the constructor and turn network or parse failures into null or false
 * rather than exceptions.
 */
using Duende.IdentityServer.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public class DynamicAuthUrlValidator : Interfaces.Services.IDynamicAuthUrlValidator
    {
        private readonly HttpClient client;
        private const string WellKnownPath = "/.well-known/openid-configuration";
        private const string IdpMetadataTagName = "IDPSSODescriptor";

        public DynamicAuthUrlValidator(IHttpClientFactory clientFactory)
        {
            // A null factory throws here; the single client it creates is reused by every call on
            // this instance.
            client = clientFactory?.CreateClient() ?? throw new ArgumentNullException(nameof(clientFactory));
        }

        public async Task<DiscoveryDocument> GetDiscoveryDoc(string authority)
        {
            // The discovery URL is the authority with the well-known path appended by plain string
            // concatenation.
            var metadataAddr = authority + WellKnownPath;
            try
            {
                var res = await client.GetAsync(metadataAddr);
                var discoveryDocString = await res.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<DiscoveryDocument>(discoveryDocString);
            }
            catch(Exception)
            {
                // Any failure, whether from the request or from deserialising the body, yields
                // null instead of an exception.
                return null;
            }
        }

        public async Task<bool> ValidateMetadataAddress(string metadataAddr)
        {
            // These argument checks run before the try block, so their exceptions reach the
            // caller, while network and XML errors become false.
            if (string.IsNullOrWhiteSpace(metadataAddr))
            {
                throw new ArgumentNullException(nameof(metadataAddr));
            }
            if (!Uri.IsWellFormedUriString(metadataAddr, UriKind.Absolute))
            {
                throw new UriFormatException(metadataAddr);
            }

            try
            {
                var res = await client.GetAsync(metadataAddr);
                if (!res.IsSuccessStatusCode)
                {
                    return false;
                }
                var metadataStr = await res.Content.ReadAsStringAsync();
                var xDoc = new XmlDocument();
                xDoc.LoadXml(metadataStr);
                // Prefixes are cleared first so that an element written as, say,
                // md:IDPSSODescriptor is matched below by its bare name; a single match is enough
                // to return true.
                RemoveNamespaces(xDoc);
                return xDoc.GetElementsByTagName(IdpMetadataTagName).Count > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Walks every element in the document and empties its prefix, which also changes the
        /// element's qualified name.
        /// </summary>
        private void RemoveNamespaces(XmlDocument xmlDoc)
        {
            foreach (XmlNode node in xmlDoc.SelectNodes("//*"))
            {
                node.Prefix = string.Empty;
            }
        }
    }
}
