using System;

namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Represents the outcome of a signature validation operation.
    /// </summary>
    public class SignatureValidationResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignatureValidationResult"/> class.
        /// </summary>
        private SignatureValidationResult()
        {
        }

        /// <summary>
        /// Success factory method.
        /// </summary>
        public static SignatureValidationResult Success()
        {
            // A successful result has a null Error, and that is what makes IsValid true.
            return new SignatureValidationResult();
        }

        /// <summary>
        /// Failure factory method.
        /// </summary>
        public static SignatureValidationResult Failure(string error, string errorMessage = null)
        {
            // Only null is rejected. An empty error string still yields a result where IsValid is
            // true, because validity is judged on Error alone.
            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }
            return new SignatureValidationResult { Error = error, ErrorMessage = errorMessage };
        }

        /// <summary>
        /// Gets a value indicating whether signature validation has succeeded.
        /// </summary>
        public bool IsValid => string.IsNullOrEmpty(Error);

        /// <summary>
        /// Gets the validation error.
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// Gets the validation error message.
        /// </summary>
        public string ErrorMessage { get; private set; }
    }
}
