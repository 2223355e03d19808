using Cydetra.Saml.Generators;

namespace Cydetra.Saml.Services;

public interface ISoapRequestService
{
    /// <summary>
    /// The caller supplies the HttpClient, so its lifetime and settings stay with the caller.
    /// </summary>
    Task<string> SendRequest(GeneratedSoapMessage message, HttpClient httpClient);
}
