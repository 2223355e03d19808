/*
 * Exceptions for a license that fails validation. InvalidLicenseException is the base, so catching
 * it also catches the audience and expiry cases. Those two each carry a fixed message and take no
 * arguments.
 */
using System;
using System.Runtime.Serialization;

namespace cydetra.tools.licensevalidator.License
{
    [Serializable]
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException()
        {
        }

        public InvalidLicenseException(string message) : base(message)
        {
        }

        public InvalidLicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor; the derived types declare none of their own.
        /// </summary>
        protected InvalidLicenseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class InvalidAudienceLicenseException : InvalidLicenseException
    {
        public InvalidAudienceLicenseException() : base("Audience is invalid for this license")
        {

        }

    }

    [Serializable]
    public class LicenseExpiredException : InvalidLicenseException
    {
        public LicenseExpiredException() : base("License has expired")
        {

        }

    }
}
