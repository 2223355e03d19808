/*
 * Helpers for XML-signature crypto setup. One reopens an existing CSP-backed RSA key under another
 * provider type on runtimes that are not .NET Core. The other turns a signature algorithm URI into
 * a SignatureDescription, falling back to built-in managed descriptions for the four RSA-SHA URIs
 * when CryptoConfig has no match.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace IdentityServer4.Saml.Extensions
{
    public static class CryptographyExtensions
    {
        public static AsymmetricAlgorithm To256Provider(this AsymmetricAlgorithm key)
        {
            // On .NET Core and .NET 5+ (per RuntimeExtensions) the key is returned as is, so the
            // cast below runs only on other runtimes.
            if (RuntimeExtensions.IsDotNetCore())
            {
                return key;
            }

            // Throws InvalidCastException when the key is not an RSACryptoServiceProvider.
            var existingRsa = (RSACryptoServiceProvider)key;

            // Points at the same key container and key number as the given key, only under
            // provider type 24.
            var cspParameters = new CspParameters
            {
                ProviderType = 24,
                KeyContainerName = existingRsa.CspKeyContainerInfo.KeyContainerName,
                KeyNumber = (int)existingRsa.CspKeyContainerInfo.KeyNumber
            };

            if (existingRsa.CspKeyContainerInfo.MachineKeyStore)
            {
                cspParameters.Flags = CspProviderFlags.UseMachineKeyStore;
            }

            // Uses |= so the machine-store flag set above is kept, and UseExistingKey opens the
            // container's current key instead of creating one.
            cspParameters.Flags |= CspProviderFlags.UseExistingKey;
            return new RSACryptoServiceProvider(cspParameters);
        }

        public static SignatureDescription SignatureDescriptionParser(this string signatureAlgorithm)
        {
            // Returns null for names CryptoConfig does not know, which sends control to the
            // fallback table.
            var signatureDescription = CryptoConfig.CreateFromName(signatureAlgorithm);
            if (signatureDescription == null)
            {
#pragma warning disable 618
                var knownTypes = new Dictionary<string, Type>
                {
                    { SignedXml.XmlDsigRSASHA1Url, typeof(ManagedRSASHA1SignatureDescription) },
                    { SignedXml.XmlDsigRSASHA256Url, typeof(ManagedRSASHA256SignatureDescription) },
                    { SignedXml.XmlDsigRSASHA384Url, typeof(ManagedRSASHA384SignatureDescription) },
                    { SignedXml.XmlDsigRSASHA512Url, typeof(ManagedRSASHA512SignatureDescription) }
                };
#pragma warning restore 618
                if (knownTypes.TryGetValue(signatureAlgorithm, out var type))
                {
                    signatureDescription = Activator.CreateInstance(type);
                }
            }
            // Yields null when the URI is in neither CryptoConfig nor the table.
            return signatureDescription as SignatureDescription;
        }
    }
}
