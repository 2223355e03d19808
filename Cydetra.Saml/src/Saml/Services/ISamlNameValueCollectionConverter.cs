using System.Collections.Specialized;
using Microsoft.AspNetCore.Http;

namespace Cydetra.Saml.Services;

/// <summary>
/// Turns the query or form of a request into the parameter collection the validators read.
/// </summary>
public interface ISamlNameValueCollectionConverter
{
    NameValueCollection Convert(IQueryCollection query);

    NameValueCollection Convert(IFormCollection form);
}
