/*
 * Holds error codes shared by services. Client codes are strings equal to their own constant names
 * through nameof, so renaming a constant changes its code. Database errors are static
 * IdentityError instances.
 */
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    public static class ErrorCodeConstants
    {
        public static class ClientErrors
        {
            public const string ClientIdConflict = nameof(ClientIdConflict);

            public const string ClientNameConflict = nameof(ClientNameConflict);
            
            public const string QuotaReached = nameof(QuotaReached);
        }

        public static class DatabaseErrors
        {
            /// <summary>
            /// The database lacks the SAML service provider tables.
            /// </summary>
            public static readonly IdentityError SamlCompatibility = new()
            {
                Code = nameof(SamlCompatibility),
                Description = "The database does not support SAML service providers"
            };
        }
    }
}
