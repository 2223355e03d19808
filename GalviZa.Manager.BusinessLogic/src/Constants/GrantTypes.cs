/*
 * Provides the OAuth grant type strings, each as a one-element collection, and all of them
 * together through GetAll.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public class GrantTypes
{
    /// <summary>
    /// Each getter builds a fresh array, so callers never share an instance. Because arrays have a
    /// fixed size, Add or Remove through ICollection throws NotSupportedException.
    /// </summary>
    public static ICollection<string> Implicit => new[] { "implicit" };
    public static ICollection<string> Code => new[] { "authorization_code" };
    public static ICollection<string> Hybrid => new[] { "hybrid" };
    public static ICollection<string> ClientCredentials => new[] { "client_credentials" };
    public static ICollection<string> CIBA => new[] { "urn:openid:params:grant-type:ciba" };
    public static ICollection<string> ResourceOwnerPassword => new[] { "password" };
    public static ICollection<string> DeviceFlow => new[] { "urn:ietf:params:oauth:grant-type:device_code" };

    /// <summary>
    /// Returns a new list on each call, holding the same seven values as the properties but in a
    /// different order.
    /// </summary>
    public static List<string> GetAll()
    {
        return new List<string>()
        {
            "implicit",
            "hybrid",
            "authorization_code",
            "client_credentials",
            "password",
            "urn:ietf:params:oauth:grant-type:device_code",
            "urn:openid:params:grant-type:ciba"
        };
    }
}
