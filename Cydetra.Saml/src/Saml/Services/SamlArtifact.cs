using Cydetra.Saml.Exceptions;

namespace Cydetra.Saml.Services
{
    /// <summary>
    /// Fixed-length SAML artifact type used in HTTP-Redirect and HTTP-Post bindings by both IDP and SP.
    /// </summary>
    /// <remarks>
    /// Strongly typed representation of a 'Type 0x0004 Artifact'.
    /// </remarks>
    public class SamlArtifact : ISamlArtifact
    {
        /// <summary>
        /// Instantiates a new Saml Artifact from its parts.
        /// </summary>
        /// <param name="typeCode">The artifact type code.</param>
        /// <param name="endpointIndex">The endpoint index.</param>
        /// <param name="sourceId">The source id.</param>
        /// <param name="messageHandle">The message handle.</param>
        public SamlArtifact(int typeCode, int endpointIndex, byte[] sourceId, byte[] messageHandle)
        {
            // Only type 4 artifacts are accepted. Their layout is a 2-byte type code, a 2-byte
            // endpoint index, a 20-byte source ID and a 20-byte message handle, 44 bytes in total.
            if (typeCode != 4)
            {
                throw new SamlArtifactException($"Invalid artifact TypeCode '{typeCode}'");
            }
            // Only a negative index is rejected here. Parsing produces at most 65535 from the two
            // bytes, but a caller of this constructor can pass larger values.
            if (endpointIndex < 0)
            {
                throw new SamlArtifactException($"Invalid artifact Endpoint Index '{endpointIndex}'");
            }
            if (sourceId == null || sourceId.Length != 20)
            {
                throw new SamlArtifactException("Invalid artifact Source ID");
            }
            if (messageHandle == null  || messageHandle.Length != 20)
            {
                throw new SamlArtifactException("Invalid artifact Message Handle");
            }
            TypeCode = typeCode;
            EndpointIndex = endpointIndex;
            // The arrays are stored as given, so changes the caller makes to them later are seen
            // through this object.
            SourceId = sourceId;
            MessageHandle = messageHandle;
        }

        /// <summary>
        /// The type identifier, e.g. Type 0x0004.
        /// </summary>
        public int TypeCode { get; }
        /// <summary>
        /// The index of the endpoint.
        /// </summary>
        public int EndpointIndex { get; }
        /// <summary>
        /// The source of the message.
        /// </summary>
        public byte[] SourceId { get; }
        /// <summary>
        /// The reference to the message associated with the artifact.
        /// </summary>
        public byte[] MessageHandle { get; }
    }
}
