/*
 * Posts a prepared SOAP message to its destination with the supplied HttpClient and returns the
 * response body as text. Any non-success status, or a response whose media type is missing or is
 * not text/xml, is logged at debug level and yields null, so callers treat null as a failed
 * exchange.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Generators;

namespace Cydetra.Saml.Services;

/// <inheritdoc />
public class SoapRequestService : ISoapRequestService
{
    private readonly ILogger<ISoapRequestService> logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="SoapRequestService"/> class.
    /// </summary>
    /// <param name="logger">The <see cref="ILogger{ISoapRequestService}" /> .</param>
    public SoapRequestService(ILogger<ISoapRequestService> logger)
    {
        this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task<string?> SendRequest(GeneratedSoapMessage message, HttpClient httpClient)
    {
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        if (httpClient == null)
        {
            throw new ArgumentNullException(nameof(httpClient));
        }

        HttpRequestMessage request = new(HttpMethod.Post, message.Message.Destination)
        {
            Content = new StringContent(message.SoapMessage, Encoding.UTF8, "text/xml"),
        };

        request.Headers.Add("SOAPAction", "http://www.oasis-open.org/committees/security");
        // The request version follows the client's default, so a client configured for a given
        // HTTP version sends this request with it.
        request.Version = httpClient.DefaultRequestVersion;

        this.logger.LogDebug($"Sending SOAP artifact request to '{message.Message.Destination}'\n'{message.SoapMessage}'");

        HttpResponseMessage response = await httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
        {
            this.logger.LogDebug($"Artifact Resolve failed. Status Code: {(int)response.StatusCode}.");
            return null;
        }

        // MediaType excludes parameters, so "text/xml; charset=utf-8" still compares equal to
        // text/xml below.
        var mediaType = response.Content.Headers.ContentType?.MediaType;
        if (string.IsNullOrEmpty(mediaType))
        {
            this.logger.LogDebug($"Unexpected Artifact Resolve format. Status Code: {(int)response.StatusCode}. Content-Type header is missing.");
            return null;
        }

        // The comparison ignores case, so "Text/XML" is accepted, while types such as
        // application/soap+xml are rejected.
        if (!string.Equals(mediaType, "text/xml", StringComparison.OrdinalIgnoreCase))
        {
            this.logger.LogDebug($"Unexpected Artifact Resolve format. Status Code: {(int)response.StatusCode}. Content-Type {response.Content.Headers.ContentType}.");
            return null;
        }

        // The body is read as a string using the charset from the response headers where one is
        // given.
        var xml = await response.Content.ReadAsStringAsync();

        this.logger.LogDebug($"Received SOAP artifact response from '{message.Message.Destination}'\n'{xml}'");

        return xml;
    }
}
