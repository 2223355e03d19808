/*
 * Extension methods that turn three IdentityServer4 token enums into the application's enums with
 * the same member names: expiration mode, token usage and access token type. Each switch matches
 * by member, not by numeric value, so the two enum types need not share underlying numbers. A
 * value outside the two handled members, such as an integer cast to the enum, falls past the
 * switch and throws IndexOutOfRangeException.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;

// ReSharper disable once CheckNamespace
namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerMappers
{
    public static class IdentityServerTokenEnumMappers
    {
        /// <summary>
        /// Absolute maps to Absolute and Sliding to Sliding; nothing else is accepted.
        /// </summary>
        public static TokenExpiration ToInternalEnum(this IdentityServer4.Models.TokenExpiration value)
        {
            switch (value)
            {
                case IdentityServer4.Models.TokenExpiration.Absolute:
                    return TokenExpiration.Absolute;
                case IdentityServer4.Models.TokenExpiration.Sliding:
                    return TokenExpiration.Sliding;
            }
            throw new System.IndexOutOfRangeException();
        }

        /// <summary>
        /// ReUse and OneTimeOnly are the only values handled.
        /// </summary>
        public static TokenUsage ToInternalEnum(this IdentityServer4.Models.TokenUsage value)
        {
            switch (value)
            {
                case IdentityServer4.Models.TokenUsage.ReUse:
                    return TokenUsage.ReUse;
                case IdentityServer4.Models.TokenUsage.OneTimeOnly:
                    return TokenUsage.OneTimeOnly;
            }
            throw new System.IndexOutOfRangeException();
        }

        /// <summary>
        /// Jwt and Reference are the only values handled; other values reach the throw below.
        /// </summary>
        public static AccessTokenType ToInternalEnum(this IdentityServer4.Models.AccessTokenType value)
        {
            switch (value)
            {
                case IdentityServer4.Models.AccessTokenType.Jwt:
                    return AccessTokenType.Jwt;
                case IdentityServer4.Models.AccessTokenType.Reference:
                    return AccessTokenType.Reference;
            }
            throw new System.IndexOutOfRangeException();
        }
    }
}
