/*
 * Converts Duende IdentityServer token enums into the same-named enums this code uses, as
 * extension methods matching member by member; the global:: prefix keeps the two sets of names
 * apart.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;

public static class DuendeTokenEnumMappers
{
    /// <summary>
    /// Sliding and Absolute map one to one. Any other value, such as one cast from an out-of-range
    /// integer, throws IndexOutOfRangeException rather than passing through.
    /// </summary>
    public static TokenExpiration ToInternalEnum(this global::Duende.IdentityServer.Models.TokenExpiration value)
    {
        return value switch
        {
            global::Duende.IdentityServer.Models.TokenExpiration.Sliding => TokenExpiration.Sliding,
            global::Duende.IdentityServer.Models.TokenExpiration.Absolute => TokenExpiration.Absolute,
            _ => throw new IndexOutOfRangeException()
        };
    }
    
    /// <summary>
    /// ReUse and OneTimeOnly map directly, and unnamed values throw as above.
    /// </summary>
    public static TokenUsage ToInternalEnum(this global::Duende.IdentityServer.Models.TokenUsage value)
    {
        return value switch
        {
            global::Duende.IdentityServer.Models.TokenUsage.ReUse => TokenUsage.ReUse,
            global::Duende.IdentityServer.Models.TokenUsage.OneTimeOnly => TokenUsage.OneTimeOnly,
            _ => throw new IndexOutOfRangeException()
        };
    }
    
    /// <summary>
    /// Jwt and Reference map directly, and anything else throws IndexOutOfRangeException.
    /// </summary>
    public static AccessTokenType ToInternalEnum(this global::Duende.IdentityServer.Models.AccessTokenType value)
    {
        return value switch
        {
            global::Duende.IdentityServer.Models.AccessTokenType.Jwt => AccessTokenType.Jwt,
            global::Duende.IdentityServer.Models.AccessTokenType.Reference => AccessTokenType.Reference,
            _ => throw new IndexOutOfRangeException()
        };
    }
}
