/*
 * Plain settings holder for a SAML identity provider: its entity id, three SAML endpoints and
 * signing certificates, with no behaviour beyond property storage.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Cydetra.AspNetCore.Authentication.Saml2p;

namespace GalviZa.Manager.BusinessLogic.Models.Duende
{
    public class IdpOptionsLite
    {
        public string EntityId { get; set; }
        public SamlEndpoint SingleSignOnEndpoint { get; set; }
        public SamlEndpoint SingleLogoutEndpoint { get; set; }
        public SamlEndpoint ArtifactResolutionEndpoint { get; set; }

        /// <summary>
        /// Marked Obsolete in favour of SigningCertificates; nothing here keeps the single
        /// certificate and the collection in sync.
        /// </summary>
        [Obsolete("Please use SigningCertificates")]
        public X509Certificate2 SigningCertificate { get; set; }
        public System.Collections.Generic.ICollection<X509Certificate2> SigningCertificates { get; set; }

        public IdpOptionsLite()
        {

        }
    }
}
