/*
 * Per-resource import choices: keep the existing secrets or supply new ones, and keep the existing
 * certificates or supply an encryption certificate and signing certificates as strings.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Entities.Import
{
    public class ResourceConfiguration
    {
        public string ResourceId { get; set; }
        public bool UseExistingSecrets { get; set; }
        public List<CreateSecretDto> Secrets { get; set; }
        public bool UseExistingCertificates { get; set; }
        public CertificatesAsMetadata Certificates { get; set; }
    }

    public class CertificatesAsMetadata
    {
        public string EncryptionCertificate { get; set; }
        public string[] SigningCertificates { get; set; }

    }
}
