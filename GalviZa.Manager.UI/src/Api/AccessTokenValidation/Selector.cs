/*
 * Picks an authentication scheme per request from the Authorization header. A Bearer credential
 * with no dot goes to the introspection scheme, and any other header yields null.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;

namespace GalviZa.Manager.Api.AccessTokenValidation
{
    public static class Selector
    {
        public static Func<HttpContext, string> ForwardReferenceToken(string introspectionScheme = "introspection")
        {
            return context =>
            {
                var (scheme, credential) = GetSchemeAndCredential(context);

                // A credential such as "Bearer abc123" routes to introspection, while "Bearer
                // a.b.c" returns null.
                if (scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase) &&
                    !credential.Contains("."))
                {
                    return introspectionScheme;
                }

                return null;
            };
        }

        public static (string scheme, string credential) GetSchemeAndCredential(HttpContext context)
        {
            var authorization = context.Request.Headers["Authorization"].FirstOrDefault();
            if (string.IsNullOrEmpty(authorization))
            {
                return ("", "");
            }

            var parts = authorization.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Doubled spaces still split into two parts, but "Bearer" alone or three tokens gives
            // an empty pair.
            if (parts.Length != 2)
            {
                return ("", "");
            }

            return (parts[0], parts[1]);
        }
    }
}
