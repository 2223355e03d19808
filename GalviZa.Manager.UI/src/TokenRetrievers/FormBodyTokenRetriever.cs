/*
 * Takes a token from a posted form's token field, or else from the Authorization header.
 */
using System;
using System.Linq;
using IdentityModel.AspNetCore.OAuth2Introspection;
using Microsoft.AspNetCore.Http;

namespace GalviZa.Manager.TokenRetrievers
{
    public class FormBodyTokenRetriever
    {
        static Func<HttpRequest, string> AuthHeaderTokenRetriever { get; set; }

        static FormBodyTokenRetriever()
        {
            AuthHeaderTokenRetriever = TokenRetrieval.FromAuthorizationHeader();
        }

        public static string FromFormBody(HttpRequest request)
        {
            if (request.HasFormContentType &&
                request.Method == HttpMethods.Post)
            {
                // A missing key leaves token empty, so FirstOrDefault gives null and the header
                // path is used; with token=abc the result is abc.
                request.Form.TryGetValue("token", out var token);
                var tokenValue = token.FirstOrDefault();
                if (!string.IsNullOrEmpty(tokenValue))
                {
                    return tokenValue;
                }
            }
            return AuthHeaderTokenRetriever(request);
        }
    }
}
