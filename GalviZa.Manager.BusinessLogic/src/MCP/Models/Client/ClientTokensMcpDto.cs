/*
 * Describes a client's token settings: allowed ID-token signing algorithms, lifetimes in seconds
 * for ID tokens, access tokens and authorization codes, and nullable flags for token content and
 * browser delivery.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client
{
    [Description("Client token settings")]
    public class ClientTokensMcpDto
    {
        [Description("Allowed identity token signing algorithms")]
        public List<string> IdentityTokenSigningAlgorithms { get; set; }

        [Description("Identity token lifetime in seconds")]
        public int? IdentityTokenLifetimeInSeconds { get; set; }

        [Description("Access token lifetime in seconds")]
        public int? AccessTokenLifetimeInSeconds { get; set; }

        /// <summary>
        /// Kept as a string, so the two documented options, 'JWT' and 'Reference', are not enforced
        /// by this type.
        /// </summary>
        [Description("Options are 'JWT' or 'Reference'")]
        public string? AccessTokenType { get; set; }

        [Description("Include JWT ID in access tokens")]
        public bool? IncludeJwtId { get; set; }

        [Description("Allow access tokens to be sent via browser")]
        public bool? AllowAccessTokensToBeSentViaBrowser { get; set; }

        [Description("Always include user claims in ID token")]
        public bool? AlwaysIncludeUserClaimsInIdToken { get; set; }

        [Description("Authorization code lifetime in seconds")]
        public int? AuthorizationCodeLifetimeInSeconds { get; set; }
    }
}
