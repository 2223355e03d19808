using System;

namespace IdentityServer4.Saml.Services.Models
{
    /// <summary>
    /// Result from a signature validation operation
    /// </summary>
    public class SignatureValidationResult
    {
        /// <summary>
        /// The constructor is private, so results come only from Success or Failure and validity
        /// depends on Error alone.
        /// </summary>
        private SignatureValidationResult()
        {
        }

        /// <summary>
        /// Successful validation result
        /// </summary>
        /// <returns></returns>
        public static SignatureValidationResult Success()
        {
            return new SignatureValidationResult();
        }

        /// <summary>
        /// Failure validation result with error
        /// </summary>
        /// <param name="error">Error message</param>
        /// <param name="errorMessage">Error details</param>
        /// <returns></returns>
        public static SignatureValidationResult Failure(string error, string errorMessage = null)
        {
            // Error must be non-null because IsValid treats a null or empty Error as success. An
            // empty string would still produce a result that reports valid.
            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            return new SignatureValidationResult {Error = error, ErrorMessage = errorMessage};
        }

        /// <summary>
        /// Indicates if the result is valid
        /// </summary>
        public bool IsValid => string.IsNullOrEmpty(this.Error);

        /// <summary>
        /// The error code, if any
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// The error message, if any
        /// </summary>
        public string ErrorMessage { get; private set; }
    }
}
