/*
 * Packs the SAML request ID, the relay state and the authentication properties into bytes and
 * reads them back, so all three can be kept from sending a request until its reply is handled.
 * Serialize and the byte-array constructor must stay in step. Both use three length-prefixed UTF-8
 * strings in the same order, and the last string holds the properties as JSON.
 */
using System;
using System.Text.Json;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.Authentication;

namespace Cydetra.AspNetCore.Authentication.Saml2p
{
    public class SamlRequestCorrelationMessage
    {
        public SamlRequestCorrelationMessage(string messageId, string relayState, AuthenticationProperties props)
        {
            MessageId = messageId ?? throw new ArgumentNullException(nameof(messageId));
            RelayState = relayState ?? throw new ArgumentNullException(nameof(relayState));
            AuthenticationProperties = props ?? throw new ArgumentNullException(nameof(props));
        }

        public byte[] Serialize()
        {
            using var memoryStream = new MemoryStream();

            using var writer = new BinaryWriter(memoryStream, Encoding.UTF8, true);
            writer.Write(MessageId);
            writer.Write(RelayState);
            writer.Write(JsonSerializer.Serialize(AuthenticationProperties));

            // Flushing before ToArray makes sure every written string is in the returned bytes.
            writer.Flush();
            return memoryStream.ToArray();
        }

        public SamlRequestCorrelationMessage(byte[] data)
        {
            using var memoryStream = new  MemoryStream(data);
            // Reads must follow the write order, and a truncated array makes ReadString throw an
            // EndOfStreamException.
            using var reader = new BinaryReader(memoryStream, Encoding.UTF8, true);
            MessageId = reader.ReadString();
            RelayState = reader.ReadString();
            AuthenticationProperties = JsonSerializer.Deserialize<AuthenticationProperties>(reader.ReadString());
        }

        public string MessageId { get; set; }
        public string RelayState { get; set; }
        public AuthenticationProperties AuthenticationProperties { get; set; }
    }
}
