/*
 * RSA PKCS#1 signature descriptions for SHA-1, SHA-256, SHA-384 and SHA-512, sharing one abstract
 * base that builds the signing formatter and the verifying deformatter. Each subclass sets
 * DigestAlgorithm to its managed hash type and names the same hash through HashAlgorithm, which
 * the base passes to SetHashAlgorithm. Signing first converts the key with To256Provider, while
 * verification uses the key as given.
 */
using System;
using System.Security.Cryptography;
using IdentityServer4.Saml.Extensions;

namespace IdentityServer4.Saml
{
    public abstract class ManagedRSASignatureDescription : SignatureDescription
    {
        public ManagedRSASignatureDescription()
        {
            // KeyAlgorithm and DigestAlgorithm hold full type names; the base sets SHA-256 as the
            // digest, and each subclass constructor runs afterwards and overwrites it.
            KeyAlgorithm = typeof(RSACryptoServiceProvider).FullName;
            
            DigestAlgorithm = typeof(SHA256Managed).FullName;
        }
        public override AsymmetricSignatureDeformatter
            CreateDeformatter(AsymmetricAlgorithm key)
        {
            if (key == null) { throw new ArgumentNullException(nameof(key)); }
            RSAPKCS1SignatureDeformatter item = new RSAPKCS1SignatureDeformatter(key);
            // The hash name comes from the subclass, so verification expects a signature made with
            // the same hash, for example "sha384" for the SHA-384 description.
            item.SetHashAlgorithm(HashAlgorithm);
            return item;
        }
        public override AsymmetricSignatureFormatter
            CreateFormatter(AsymmetricAlgorithm key)
        {
            if (key == null) { throw new ArgumentNullException(nameof(key)); }
            // Only this signing path converts the key; CreateDeformatter passes its key straight
            // to the deformatter.
            var legacyProvider = key.To256Provider();
            RSAPKCS1SignatureFormatter item = new RSAPKCS1SignatureFormatter(legacyProvider);
            item.SetHashAlgorithm(HashAlgorithm);
            return item;
        }

        /// <summary>
        /// Short hash name such as "sha256" that both formatter and deformatter are configured
        /// with; it must name the same hash as DigestAlgorithm.
        /// </summary>
        public abstract string HashAlgorithm { get; }
    }

    public class ManagedRSASHA1SignatureDescription : ManagedRSASignatureDescription
    {
        public ManagedRSASHA1SignatureDescription()
        {
            DigestAlgorithm = typeof(SHA1Managed).FullName;
        }

        public override string HashAlgorithm => "sha1";
    }
    
    public class ManagedRSASHA256SignatureDescription : ManagedRSASignatureDescription
    {
        public ManagedRSASHA256SignatureDescription()
        {
            DigestAlgorithm = typeof(SHA256Managed).FullName;
        }

        public override string HashAlgorithm => "sha256";
    }
    
    public class ManagedRSASHA384SignatureDescription : ManagedRSASignatureDescription
    {
        public ManagedRSASHA384SignatureDescription()
        {
            DigestAlgorithm = typeof(SHA384Managed).FullName;
        }

        public override string HashAlgorithm => "sha384";
    }
    
    
    public class ManagedRSASHA512SignatureDescription : ManagedRSASignatureDescription
    {
        public ManagedRSASHA512SignatureDescription()
        {
            DigestAlgorithm = typeof(SHA512Managed).FullName;
        }

        public override string HashAlgorithm => "sha512";
    }
}
