/*
 * Checks external identity provider addresses over HTTP using a client from the factory. For an
 * authority it fetches the OpenID Connect discovery document at the well-known path and
 * deserializes it. For a metadata URL it loads the XML and reports whether it contains an
 * IDPSSODescriptor element, the SAML identity provider descriptor. Network, parse and
 * deserialization errors are turned into null or false instead of being thrown.
 */
using GalviZa.Manager.BusinessLogic.Interfaces.Services;
using GalviZa.Manager.BusinessLogic.Models;
using Newtonsoft.Json;
using System.Xml;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class DynamicAuthUrlValidator : IDynamicAuthUrlValidator
{
    private readonly HttpClient client;
    private const string WellKnownPath = "/.well-known/openid-configuration";
    private const string IdpMetadataTagName = "IDPSSODescriptor";

    public DynamicAuthUrlValidator(IHttpClientFactory clientFactory)
    {
        this.client = clientFactory?.CreateClient() ?? throw new ArgumentNullException(nameof(clientFactory));
    }

    public async Task<DiscoveryDocument> GetDiscoveryDoc(string authority)
    {
        string path = authority + WellKnownPath;
        string resultJson;

        try
        {
            HttpResponseMessage result = await client.GetAsync(requestUri: path);
            resultJson = await result.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<DiscoveryDocument>(value: resultJson);
        }
        catch (Exception)
        {
            // Any failure, including a malformed body, yields null, so callers must handle a
            // missing document.
            return null;
        }
    }


    public async Task<bool> ValidateMetadataAddress(string metadataAddr)
    {
        if (string.IsNullOrWhiteSpace(value: metadataAddr))
        {
            throw new ArgumentNullException(paramName: nameof(metadataAddr));
        }

        // Input errors are thrown before the try block, so only empty or non-absolute addresses
        // reach the caller as exceptions; every later failure returns false.
        if (!Uri.IsWellFormedUriString(uriString: metadataAddr, uriKind: UriKind.Absolute))
        {
            throw new UriFormatException(textString: metadataAddr);
        }

        try
        {
            HttpResponseMessage result = await client.GetAsync(requestUri: metadataAddr);
            if (!result.IsSuccessStatusCode)
            {
                return false;
            }

            string responseXml = await result.Content.ReadAsStringAsync();
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml: responseXml);

            // strip name spaces and re check xml element names to handle responses with xml name spaces, prefix or not.
            this.RemoveNamespaces(xmlDoc: xmlDoc);

            return xmlDoc.GetElementsByTagName(IdpMetadataTagName).Count > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Clearing Prefix lets GetElementsByTagName match the bare name, since it compares against the
    /// qualified name; e.g. "md:IDPSSODescriptor" becomes "IDPSSODescriptor".
    /// </summary>
    private void RemoveNamespaces(XmlDocument xmlDoc)
    {
        foreach (XmlNode node in xmlDoc.SelectNodes(xpath: "//*"))
        {
            node.Prefix = string.Empty;
        }
    }
}
