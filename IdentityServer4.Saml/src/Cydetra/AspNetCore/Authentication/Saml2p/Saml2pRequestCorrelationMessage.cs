using System;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Authentication;
using Newtonsoft.Json;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    /// <summary>
    ///     Represents the correlation state of a request
    /// </summary>
    public class Saml2pRequestCorrelationMessage
    {
        /// <summary>
        ///     Creates a new instance of <see cref="Saml2pRequestCorrelationMessage" />
        /// </summary>
        /// <param name="messageId">The identifier of the initiating message.</param>
        /// <param name="relayState">The relayState value echoed by the remote peer.</param>
        /// <param name="props">Auth properties incorporated in the original request.</param>
        public Saml2pRequestCorrelationMessage(string messageId, string relayState, AuthenticationProperties props)
        {
            // None of the three values may be null, because BinaryWriter.Write(string) throws on
            // null and Serialize would then fail.
            MessageId = messageId ?? throw new ArgumentNullException(nameof(messageId));
            RelayState = relayState ?? throw new ArgumentNullException(nameof(relayState));
            AuthenticationProperties = props ?? throw new ArgumentNullException(nameof(props));
        }

        /// <summary>
        ///     The SAML message ID of the authentication request
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        ///     The relay state of the authentication request
        /// </summary>
        public string RelayState { get; set; }

        /// <summary>
        ///     The authentication properties of the request
        /// </summary>
        public AuthenticationProperties AuthenticationProperties { get; set; }

        /// <summary>
        ///     Serializes the correlation message
        /// </summary>
        public byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
                {
                    // Each string is written with a length prefix. The order MessageId,
                    // RelayState, properties JSON must match the byte-array constructor exactly.
                    writer.Write(MessageId);
                    writer.Write(RelayState);
                    // The authentication properties are stored as a JSON string so that they fit
                    // the same length-prefixed format.
                    writer.Write(JsonConvert.SerializeObject(AuthenticationProperties));
                    writer.Flush();
                    // ToArray returns a copy of the bytes, so the array stays valid after the
                    // stream is disposed.
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        ///     Initializes a new instance of <see cref="Saml2pRequestCorrelationMessage" />
        /// </summary>
        /// <param name="data"></param>
        public Saml2pRequestCorrelationMessage(byte[] data)
        {
            // Reads the fields back in the order Serialize wrote them. Null data throws
            // ArgumentNullException, and data that ends too early throws EndOfStreamException.
            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
                {
                    MessageId = reader.ReadString();
                    RelayState = reader.ReadString();
                    // The properties JSON is turned back into AuthenticationProperties through
                    // Json.NET.
                    AuthenticationProperties = JsonConvert.DeserializeObject<AuthenticationProperties>(reader.ReadString());
                }
            }
        }
    }
}
