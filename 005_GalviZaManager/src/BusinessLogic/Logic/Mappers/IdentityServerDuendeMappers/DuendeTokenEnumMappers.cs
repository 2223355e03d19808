using System;
using GalviZa.Manager.BusinessLogic;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers
{
    /// <summary>
    /// Converts Open.IdentityServer token enums into the tool's own enums, member by member, so
    /// their numeric values do not need to match.
    /// </summary>
    public static class DuendeTokenEnumMappers
    {
        public static TokenExpiration ToInternalEnum(this Open.IdentityServer.Models.TokenExpiration value)
        {
            switch (value)
            {
                case Open.IdentityServer.Models.TokenExpiration.Sliding:
                    return TokenExpiration.Sliding;
                case Open.IdentityServer.Models.TokenExpiration.Absolute:
                    return TokenExpiration.Absolute;
                default:
                    // Any value without a named case, such as one cast from an out-of-range
                    // integer, throws instead of falling back to a default.
                    throw new IndexOutOfRangeException();
            }
        }
        public static TokenUsage ToInternalEnum(this Open.IdentityServer.Models.TokenUsage value)
        {
            switch (value)
            {
                case Open.IdentityServer.Models.TokenUsage.ReUse:
                    return TokenUsage.ReUse;
                case Open.IdentityServer.Models.TokenUsage.OneTimeOnly:
                    return TokenUsage.OneTimeOnly;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
        public static AccessTokenType ToInternalEnum(this Open.IdentityServer.Models.AccessTokenType value)
        {
            switch (value)
            {
                case Open.IdentityServer.Models.AccessTokenType.Jwt:
                    return AccessTokenType.Jwt;
                case Open.IdentityServer.Models.AccessTokenType.Reference:
                    return AccessTokenType.Reference;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }
}
