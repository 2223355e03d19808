using System;

namespace IdentityServer4.Saml.Exceptions
{
    /// <summary>A validator was chained where the message it checks can't be.</summary>
    public class ValidatorException : SamlException
    {
        public ValidatorException() : base("The SAML message can't be checked by this validator")
        {
        }

        public ValidatorException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// All of these derive from SamlException, so one catch of that type covers each of them.
    /// </summary>
    public class SignatureValidationException : SamlException
    {
        public SignatureValidationException(string message) : base(message)
        {
        }
    }

    public class SamlNotSupportedException : SamlException
    {
        public SamlNotSupportedException(string message) : base(message)
        {
        }
    }

    public class SigningKeyException : SamlException
    {
        public SigningKeyException(string message) : base(message)
        {
        }
    }

    public class SingleSignOnResponseGenerationException : SamlException
    {
        public SingleSignOnResponseGenerationException(string message) : base(message)
        {
        }
    }

    public class ServiceProviderNotFoundException : SamlException
    {
        public ServiceProviderNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Unlike its siblings, this name has no Exception suffix; a catch must use it exactly as
    /// written.
    /// </summary>
    public class AssertionConsumerServiceNotFound : SamlException
    {
        public AssertionConsumerServiceNotFound(string message) : base(message)
        {
        }
    }
}

namespace IdentityServer4.Saml
{
    /// <summary>The build time stamp is not a date of the expected form.</summary>
    public class BuildTimeStampException : Exception
    {
        /// <summary>
        /// Derives from Exception, not SamlException, so handlers that catch only SamlException
        /// never see it.
        /// </summary>
        public BuildTimeStampException(string message) : base(message)
        {
        }
    }
}
