/*
 * Metadata serializer that, when writing an entity descriptor that is a Saml2EntityDescriptor,
 * adds a saml2 namespace declaration, an optional validUntil and a cacheDuration attribute, then
 * writes the base attributes.
 */
using Cydetra.IdentityModel.Metadata;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace IdentityServer4.Saml
{
    using Cydetra.IdentityModel.Metadata;
    using System.Xml;

    internal class Saml2MetadataSerializer : MetadataSerializer
    {
        protected override void WriteCustomAttributes<T>(XmlWriter writer, T source)
        {
            // The check is on the generic argument, not the runtime type; the as cast then skips
            // entity descriptors that are not Saml2EntityDescriptor.
            if (typeof(T) == typeof(EntityDescriptor))
            {
                var entityDescriptor = source as Models.Saml2EntityDescriptor;
                if (entityDescriptor != null)
                {
                    writer.WriteAttributeString("saml2", "xmlns", "urn:oasis:names:tc:SAML:2.0:assertion");
                    if (entityDescriptor.ValidUntil.HasValue)
                    {
                        // validUntil appears only when set, formatted by ToSaml2DateTimeString.
                        writer.WriteAttributeString("validUntil", null, Extensions.DateTimeExtensions.ToSaml2DateTimeString(entityDescriptor.ValidUntil.Value));
                    }
                    writer.WriteAttributeString("cacheDuration", null, entityDescriptor.CacheDuration);
                }
            }
            // Runs for every T, after any SAML attributes, so the base attributes are always
            // written.
            base.WriteCustomAttributes(writer, source);
        }
         
    }
}
