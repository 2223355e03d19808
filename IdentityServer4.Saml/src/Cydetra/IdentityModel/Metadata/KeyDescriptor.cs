/*
 * Describes one metadata key: its KeyInfo, a KeyType usage, and the encryption methods it accepts.
 */
using Microsoft.IdentityModel.Xml;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Cydetra.IdentityModel.Metadata
{
    public class KeyDescriptor
    {

        public KeyDescriptor() { }
        
        public KeyDescriptor(KeyInfo keyInfo) { KeyInfo = keyInfo; }

        public KeyInfo KeyInfo { get; set; }

        public KeyType Use { get; set; }

        /// <summary>
        /// Get-only and starts empty, so callers add items instead of replacing the list.
        /// </summary>
        public ICollection<EncryptionMethod> EncryptionMethods { get; } = new Collection<EncryptionMethod>();
    }
}
