using System.Collections.Specialized;
using Microsoft.AspNetCore.Http;

namespace Cydetra.Saml.Services;

/// <summary>
/// Copies every value of the query or form; a key with several values keeps all of them.
/// </summary>
public class SamlNameValueCollectionConverter : ISamlNameValueCollectionConverter
{
    public NameValueCollection Convert(IQueryCollection query) => Convert(query.Select(x => (x.Key, x.Value)));

    public NameValueCollection Convert(IFormCollection form) => Convert(form.Select(x => (x.Key, x.Value)));

    private static NameValueCollection Convert(IEnumerable<(string Key, Microsoft.Extensions.Primitives.StringValues Values)> pairs)
    {
        var collection = new NameValueCollection();
        foreach (var (key, values) in pairs)
        {
            foreach (var value in values)
            {
                collection.Add(key, value);
            }
        }

        return collection;
    }
}
