using System;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Licensing
{
    /// <summary>
    /// VerifySignature returns false for a wrong signature and throws when the certificate or key
    /// cannot be loaded.
    /// </summary>
    public interface IDigitalSignature
    {
        /// <summary>
        /// Verifies the signature.
        /// </summary>
        /// <param name="dataToVerify">The data to verify.</param>
        /// <param name="signedData">The signed data.</param>
        /// <returns></returns>
        bool VerifySignature(Byte[] dataToVerify, Byte[] signedData);

        /// <summary>
        /// Gets or sets the public key certificate path.
        /// </summary>
        /// <value>
        /// The public key certificate path.
        /// </value>
        string PublicKeyCertificatePath { get; set; }
    }
}
