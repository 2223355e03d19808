/*
 * Converts Duende IdentityServer token settings (expiration, usage, access token type) into the
 * same-named unqualified enums, as extension methods called on the Duende values. Each method
 * matches cases by member name and throws for any value it does not list.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers
{
    public static class DuendeTokenEnumMappers
    {
        /// <summary>
        /// The unqualified return type differs from the global-qualified Duende parameter type, so
        /// the switch translates by name rather than by numeric value.
        /// </summary>
        public static TokenExpiration ToInternalEnum(this global::Duende.IdentityServer.Models.TokenExpiration value)
        {
            switch (value)
            {
                case global::Duende.IdentityServer.Models.TokenExpiration.Absolute:
                    return TokenExpiration.Absolute;
                case global::Duende.IdentityServer.Models.TokenExpiration.Sliding:
                    return TokenExpiration.Sliding;
            }

            // An undefined value, such as an int 7 cast to the Duende enum, falls past both cases
            // and throws; a new Duende member needs its own case.
            throw new IndexOutOfRangeException();
        }

        public static TokenUsage ToInternalEnum(this global::Duende.IdentityServer.Models.TokenUsage value)
        {
            switch (value)
            {
                case global::Duende.IdentityServer.Models.TokenUsage.OneTimeOnly:
                    return TokenUsage.OneTimeOnly;
                case global::Duende.IdentityServer.Models.TokenUsage.ReUse:
                    return TokenUsage.ReUse;
            }

            throw new IndexOutOfRangeException();
        }

        public static AccessTokenType ToInternalEnum(this global::Duende.IdentityServer.Models.AccessTokenType value)
        {
            switch (value)
            {
                case global::Duende.IdentityServer.Models.AccessTokenType.Jwt:
                    return AccessTokenType.Jwt;
                case global::Duende.IdentityServer.Models.AccessTokenType.Reference:
                    return AccessTokenType.Reference;
            }

            // As above, only Jwt and Reference map.
            throw new IndexOutOfRangeException();
        }
    }
}
