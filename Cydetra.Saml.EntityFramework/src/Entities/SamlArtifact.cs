using System;

namespace Cydetra.Saml.EntityFramework.Entities
{
    /// <summary>
    /// A SAML message held for artifact resolution, by its artifact (the fields of Cydetra.Saml's
    /// SamlArtifactData).
    /// </summary>
    public class SamlArtifact
    {
        public string Key { get; set; }

        public string EntityId { get; set; }

        public string MessageType { get; set; }

        public string Message { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime Expiration { get; set; }
    }
}
