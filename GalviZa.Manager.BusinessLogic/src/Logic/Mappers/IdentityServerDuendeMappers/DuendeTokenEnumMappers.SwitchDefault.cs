/*
 * Three extension methods translate the Duende token expiration, token usage and access token type
 * enums, one case per named member. Any other value, including an undefined number cast to the
 * Duende enum, throws IndexOutOfRangeException instead of passing through.
 */
using System;
using GalviZa.Manager.BusinessLogic;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers
{
    /// <summary>
    /// Converts Duende IdentityServer token enums into the tool's own enums, member by member, so
    /// their numeric values do not need to match.
    /// </summary>
    public static class DuendeTokenEnumMappers
    {
        /// <summary>
        /// Sliding and Absolute map to the internal members with the same names, whatever their
        /// numeric values are.
        /// </summary>
        public static TokenExpiration ToInternalEnum(this global::Duende.IdentityServer.Models.TokenExpiration value)
        {
            switch (value)
            {
                case global::Duende.IdentityServer.Models.TokenExpiration.Sliding:
                    return TokenExpiration.Sliding;
                case global::Duende.IdentityServer.Models.TokenExpiration.Absolute:
                    return TokenExpiration.Absolute;
                // This is reached only by values outside the two named members, such as
                // (TokenExpiration)7.
                default:
                    throw new IndexOutOfRangeException();
            }
        }
        /// <summary>
        /// ReUse and OneTimeOnly map by name; every other value throws.
        /// </summary>
        public static TokenUsage ToInternalEnum(this global::Duende.IdentityServer.Models.TokenUsage value)
        {
            switch (value)
            {
                case global::Duende.IdentityServer.Models.TokenUsage.ReUse:
                    return TokenUsage.ReUse;
                case global::Duende.IdentityServer.Models.TokenUsage.OneTimeOnly:
                    return TokenUsage.OneTimeOnly;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
        /// <summary>
        /// Jwt and Reference map by name, which makes this a checked alternative to the direct int
        /// cast used in the client mapper.
        /// </summary>
        public static AccessTokenType ToInternalEnum(this global::Duende.IdentityServer.Models.AccessTokenType value)
        {
            switch (value)
            {
                case global::Duende.IdentityServer.Models.AccessTokenType.Jwt:
                    return AccessTokenType.Jwt;
                case global::Duende.IdentityServer.Models.AccessTokenType.Reference:
                    return AccessTokenType.Reference;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }
}
