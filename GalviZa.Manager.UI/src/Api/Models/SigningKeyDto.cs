/*
 * Carries a signing key's identifier, version, algorithm, creation time and whether it is an X.509
 * certificate.
 */
using System;

namespace GalviZa.Manager.Api.Models
{
    public class SigningKeyDto
    {
        public string Id { get; set; }
        public int Version { get; set; }
        public string Algorithm { get; set; }
        public DateTime Created { get; set; }
        public bool IsX509Certificate { get; set; }
    }
}
