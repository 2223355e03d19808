using Cydetra.Saml.Extensions;
using System;

namespace Cydetra.Saml.Validation.Errors
{
    /// <summary>
    /// Signature Invalid
    /// </summary>
    public class SignatureInvalid : SignatureValidatorError
    {
        /// <summary>
        /// Represents an error of type <c>SignatureInvalid</c>.
        /// </summary>
        private const string errorType = "SignatureInvalid";

        /// <summary>
        /// Returns an <see cref="SignatureInvalid"/> message.
        /// </summary>
        /// <returns>A <see cref="SignatureInvalid"/> error message.</returns>
        private static string GetErrorMessage()
        {
            // The text is fixed, so every instance of this error carries the same message and any
            // detail about the failure has to be passed some other way.
            return "SAML message signature is invalid.";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignatureInvalid"/> class.
        /// </summary>
        public SignatureInvalid(Type validator, string serviceProviderEntityId)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage())
        {
        }
    }

    /// <summary>
    /// Assertion Signature Invalid
    /// </summary>
    public class AssertionSignatureInvalid : SignatureValidatorError
    {
        /// <summary>
        /// Represents an error of type <c>AssertionSignatureInvalid</c>.
        /// </summary>
        private const string errorType = "AssertionSignatureInvalid";

        /// <summary>
        /// Returns an <see cref="AssertionSignatureInvalid"/> message.
        /// </summary>
        /// <returns>A <see cref="AssertionSignatureInvalid"/> error message.</returns>
        private static string GetErrorMessage(string validationError, string validationErrorDescription)
        {
            // Both parts are interpolated as given, so a null error or description shows up as an
            // empty segment around the colon rather than raising an error.
            return $"SAML Assertion signature is invalid. {validationError}: {validationErrorDescription}";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssertionSignatureInvalid"/> class.
        /// </summary>
        public AssertionSignatureInvalid(Type validator, string serviceProviderEntityId, string validationError, string validationErrorDescription)
            : base(validator, serviceProviderEntityId, errorType, GetErrorMessage(validationError, validationErrorDescription))
        {
        }
    }
}
