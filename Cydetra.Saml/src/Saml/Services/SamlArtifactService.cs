/*
 * Builds and parses 44-byte SAML artifacts carried as Base64 text. CreateArtifact writes a type
 * code of 4, a big-endian endpoint index, a 20-byte SHA-1 source ID from CreateSourceId and a
 * 20-byte random handle from CreateMessageHandle. ParseArtifact decodes the same layout and passes
 * the parts to SamlArtifact, whose constructor checks the type code and lengths. Bad input is
 * logged through the injected logger and then surfaces as an exception.
 */
using Microsoft.Extensions.Logging;
using Cydetra.Saml.Exceptions;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Service class for performing common artifact operations.
    /// </summary>
    public class SamlArtifactService : ISamlArtifactService
    {
        private readonly ILogger<ISamlArtifactService> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlArtifactService"/> class.
        /// </summary>
        /// <param name="logger">An instance of a SAML service logger.</param>
        public SamlArtifactService(ILogger<ISamlArtifactService> logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public string CreateArtifact(string entityId, int endpointIndex)
        {
            if (string.IsNullOrWhiteSpace(entityId))
            {
                throw new ArgumentNullException(nameof(entityId));
            }

            // Layout: bytes 0–1 hold the type code, 2–3 the endpoint index, 4–23 the source ID and
            // 24–43 the message handle. bytes[0] stays zero, so the type code reads as 0x0004.
            var bytes = new byte[44];
            bytes[1] = 4;
            // Only the low 16 bits of the index are kept, high byte first: 300 is written as 0x01,
            // 0x2C, and 65537 is written as 1.
            bytes[2] = (byte)(endpointIndex >> 8);
            bytes[3] = (byte)endpointIndex;
            Array.Copy(CreateSourceId(entityId), 0, bytes, 4, 20);
            Array.Copy(CreateMessageHandle(), 0, bytes, 24, 20);

            // 44 bytes always encode to 60 Base64 characters.
            return Convert.ToBase64String(bytes);
        }

        /// <inheritdoc />
        public ISamlArtifact ParseArtifact(string artifact)
        {
            if (string.IsNullOrWhiteSpace(artifact))
            {
                throw new ArgumentNullException(nameof(artifact));
            }
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(artifact);
            }
            catch (FormatException)
            {
                // A decoding failure is reported as SamlArtifactTypeNotSupportedException, not as
                // the FormatException.
                logger.LogDebug($"Artifact is not base64 encoded: '{artifact}'");
                throw new SamlArtifactTypeNotSupportedException("Artifact is not base64 encoded");
            }
            if (bytes == null)
            {
                logger.LogDebug($"Artifact could not be converted to bytes: '{artifact}'");
                throw new SamlArtifactTypeNotSupportedException("Artifact could not be converted to bytes");
            }
            // Any other length is rejected before the fixed offsets below are used to slice the
            // bytes, including valid Base64 of a different size.
            if (bytes.Length != 44)
            {
                logger.LogInformation($"Artifact does not contain expected number of bytes: '{artifact}'");
                throw new SamlArtifactTypeNotSupportedException("Artifact does not contain expected number of bytes");
            }

            // Only byte 1 is read as the type code. Bytes 2 and 3 recombine into 0–65535; for
            // example, 0x01, 0x2C gives 300.
            var typeCode = Convert.ToInt32(bytes[1]);
            var endpointIndex = (bytes[2] << 8) | bytes[3];
            var sourceId = bytes.Skip(4).Take(20).ToArray();
            var messageHandle = bytes.Skip(24).Take(20).ToArray();

            try
            {
                return new SamlArtifact(typeCode, endpointIndex, sourceId, messageHandle);
            }
            catch (SamlArtifactException ex)
            {
                logger.LogDebug(ex, $"Failed to parse artifact: '{artifact}'");
                // The exception is rethrown unchanged after logging, so callers still get the
                // SamlArtifactException with its original stack trace.
                throw;
            }
        }

        /// <inheritdoc />
        public byte[] CreateSourceId(string entityId)
        {
            if (string.IsNullOrWhiteSpace(entityId))
            {
                throw new ArgumentNullException(nameof(entityId));
            }
            using (var sha1 = SHA1.Create())
            {
                // SHA-1 always yields 20 bytes, exactly the width of the source ID slot that
                // CreateArtifact copies it into.
                return sha1.ComputeHash(Encoding.UTF8.GetBytes(entityId));
            }
        }

        /// <summary>
        /// Create a message handle for an artifact.
        /// </summary>
        virtual internal byte[] CreateMessageHandle()
        {
            // Because the method is virtual and internal, a subclass in this assembly can supply
            // its own handle in place of 20 random bytes.
            return SamlCryptoRandom.CreateRandomBytes(20);
        }
    }
}
