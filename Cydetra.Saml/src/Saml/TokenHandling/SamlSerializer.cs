/*
 * Extends the SAML 2.0 serializer for two elements that the base serializer reads while parsing an
 * assertion. ReadEncryptedId decrypts an EncryptedID through the decryption service, using the RSA
 * private key of the configured certificate, then reads the result as an ordinary NameID.
 * ReadAuthenticationContext can skip AuthnContext entirely when options ask for it. Otherwise,
 * when the base reader fails with IDX13118 and the context holds an AuthnContextDecl, it builds
 * the context from that declaration.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Microsoft.IdentityModel.Tokens.Saml2;
using Cydetra.Saml.Configuration;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.Services;

namespace Cydetra.Saml.TokenHandling
{
    public class SamlSerializer : Saml2Serializer
    {
        /// <summary>
        /// The certificate may be null. ReadEncryptedId is the only code here that uses it, to get
        /// its RSA private key.
        /// </summary>
        private readonly X509Certificate2 encryptionCertificate;
        private readonly ISamlDecryptionService decryptionService;
        private readonly SamlSpOptions options;

        public SamlSerializer(
            ISamlDecryptionService decryptionService,
            SamlSpOptions options,
            X509Certificate2 encryptionCertificate = null)
        {
            this.decryptionService = decryptionService ?? throw new ArgumentNullException(nameof(decryptionService));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            this.encryptionCertificate = encryptionCertificate;
        }

        protected override Saml2NameIdentifier ReadEncryptedId(XmlDictionaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // MoveToContent skips whitespace and other non-content nodes. If the reader is not
            // then on an EncryptedID start tag, ReadStartElement throws an XmlException naming the
            // expected element.
            reader.MoveToContent();
            if (!reader.IsStartElement("EncryptedID", "urn:oasis:names:tc:SAML:2.0:assertion"))
            {
                reader.ReadStartElement("EncryptedID", "urn:oasis:names:tc:SAML:2.0:assertion");
            }

            // ReadOuterXml takes the whole EncryptedID subtree and advances the reader past it, so
            // the base serializer continues after the element.
            var encryptedIdXml = XmlExtensions.CreateFromString(reader.ReadOuterXml());
            // .Result blocks until decryption finishes, because this override must return
            // synchronously.
            var decryptedKeyXml = decryptionService.DecryptXml(
                encryptedIdXml.DocumentElement,
                encryptionCertificate.GetRSAPrivateKey()).Result;

            if(decryptedKeyXml == null)
            {
                throw new SamlDecryptionException("Failed to parse encrypted ID");
            }

            // The decrypted XML is re-read through a dictionary reader so that the base ReadNameId
            // can parse it like a plain NameID.
            using var strReader = new StringReader(decryptedKeyXml.OuterXml);
            using var xmlReader = strReader.CreateXmlReader();
            using var dictionaryReader = XmlDictionaryReader.CreateDictionaryReader(xmlReader);
            return ReadNameId(dictionaryReader);
        }

        protected override Saml2AuthenticationContext ReadAuthenticationContext(XmlDictionaryReader reader)
        {
            try
            {
                // When the check is skipped, Skip moves past the whole AuthnContext element, and
                // the returned context is created without running any constructor, so all of its
                // fields hold default values.
                if (options.SkipAuthnContextCheck)
                {
                    reader.Skip();
                    return (Saml2AuthenticationContext)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(
                        typeof(Saml2AuthenticationContext));
                }

                // The base read goes through the virtual BaseReadAuthenticationContext, so it can
                // be substituted.
                return BaseReadAuthenticationContext(reader);
            }
            catch (Saml2SecurityTokenReadException ex)
            {
                // Only a read failure whose message contains IDX13118 is recovered; every other
                // read failure propagates.
                if (!ex.Message.Contains("IDX13118"))
                {
                    throw;
                }
                // There are some assertions found in the wild that include an `AuthenticationContextDecl` but no
                // `AuthenticationContextClassRef`.
                if (reader.IsStartElement("AuthnContextDecl", "urn:oasis:names:tc:SAML:2.0:assertion"))
                {
                    // The URI kind comes from the requested authentication context and defaults to
                    // Absolute when none is configured.
                    var uriKind = options.RequestedAuthenticationContext?.ContextClassReferenceUriKind ?? UriKind.Absolute;
                    // A null read throws SamlNotSupportedException with a message naming the
                    // required kind. A UriKind value outside the three named cases throws
                    // ArgumentOutOfRangeException instead.
                    var declRef = reader.ReadUriElement(uriKind)
                                  ?? throw new SamlNotSupportedException(uriKind switch
                                  {
                                      UriKind.RelativeOrAbsolute => "Unable to read AuthnContextDecl as relative or absolute URI",
                                      UriKind.Absolute => "AuthnContextDecl must contain an absolute URI",
                                      UriKind.Relative => "AuthnContextDecl must contain a relative URI",
                                      _ => throw new ArgumentOutOfRangeException()
                                  });

                    // The declaration is kept as the declaration reference, which gives no
                    // class-reference claim; a relative one, which that property cannot hold, is
                    // left out.
                    var authnContext = new Saml2AuthenticationContext { DeclarationReference = declRef.IsAbsoluteUri ? declRef : null };

                    // Reads zero or more AuthenticatingAuthority elements, accepting each as a
                    // relative or absolute URI.
                    while (reader.IsStartElement("AuthenticatingAuthority", "urn:oasis:names:tc:SAML:2.0:assertion"))
                    {
                        authnContext.AuthenticatingAuthorities.Add(reader.ReadUriElement(UriKind.RelativeOrAbsolute));
                    }

                    // Consumes the closing AuthnContext tag. This relies on the reader still being
                    // inside AuthnContext where the base read stopped.
                    reader.ReadEndElement();

                    return authnContext;
                }

                // Reached when the failed context holds neither a class reference nor an
                // AuthnContextDecl.
                throw new SamlNotSupportedException("AuthnContext must contain an authentication class reference or declaration");
            }
        }

        /// <summary>
        /// Gives code in this assembly a direct way to call the protected override.
        /// </summary>
        internal Saml2AuthenticationContext ReadAuthenticationContextSpy(XmlDictionaryReader reader)
        {
            return ReadAuthenticationContext(reader);
        }

        /// <summary>
        /// Because this is virtual and internal, a subclass in this assembly can replace the base
        /// read, for example to make it throw IDX13118 on demand.
        /// </summary>
        internal virtual Saml2AuthenticationContext BaseReadAuthenticationContext(XmlDictionaryReader reader)
        {
            return base.ReadAuthenticationContext(reader);
        }
    }
}
