/*
 * Holds a stored SAML message with its entity ID, message type, creation time and expiration time.
 */
using System;

namespace Cydetra.Saml.Models;

public class SamlArtifactData
{
    public string EntityId { get; set; }
    public string MessageType { get; set; }
    public string Message { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime Expiration { get; set; }
}
