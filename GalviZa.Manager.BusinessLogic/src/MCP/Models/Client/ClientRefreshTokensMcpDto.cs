/*
 * Describes a client's refresh-token policy as nullable flags and lifetimes in seconds, so any
 * value can be left out instead of being forced to false or zero.
 */
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client
{
    public class ClientRefreshTokensMcpDto
    {
        [Description("")]
        public bool? AllowOfflineAccess { get; set; }

        [Description("Update the claims in the Access Token when the token is renewed")]
        public bool? UpdateAccessTokenClaimsOnRefresh { get; set; }

        [Description("Absolute lifetime of a refresh token in seconds")]
        public int? AbsoluteRefreshTokenLifetime { get; set; }

        [Description("When false Refresh Tokens can only be used once. It is recommended to keep this false for security best practice")]
        public bool? RefreshTokenCanBeReused { get; set; }

        [Description("Set token expiration to sliding enabling the value for sliding expiration lifetime alongside the absolute one")]
        public bool? EnableSlidingTokenExpiry { get; set; }

        /// <summary>
        /// Per EnableSlidingTokenExpiry's description, this window sits alongside
        /// AbsoluteRefreshTokenLifetime; both are in seconds, so 1296000 here is 15 days.
        /// </summary>
        [Description("Sliding expiration lifetime in seconds")]
        public int? SlidingRefreshTokenLifetime { get; set; }
    }
}
