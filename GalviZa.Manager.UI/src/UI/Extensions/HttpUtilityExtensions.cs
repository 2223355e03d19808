/*
 * Repeatedly URL-decodes a resource id until decoding no longer changes it, so ids encoded several
 * times come back plain.
 */
using System.Web;

namespace GalviZa.Manager.UI.Extensions;

public static class HttpUtilityExtensions
{
    public static string DecodeResourceId(this string encodedId)
    {
        var decodedId = string.Empty;

        var decoded = HttpUtility.UrlDecode(encodedId);
        // For example "a%2520b" decodes to "a%20b", then "a b", then stops; a null decode returns
        // the empty string.
        while (decoded != null && decoded != decodedId)
        {
            decodedId = decoded;
            decoded = HttpUtility.UrlDecode(decoded);
        }

        return decodedId;
    }
}
