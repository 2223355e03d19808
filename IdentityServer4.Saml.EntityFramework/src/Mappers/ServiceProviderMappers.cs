/*
 * Converts SAML service provider records between the persisted entity shape and the runtime model,
 * in both directions. The two public methods copy scalar flags directly and pass each collection
 * and certificate to a private extension overload, chosen by argument type. A null collection
 * becomes an empty one, so neither side gets a null list or dictionary, while a null provider maps
 * to null. Certificates are stored as raw encoded bytes and rebuilt as X509Certificate2 objects
 * when read back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using IdentityServer4.Saml.EntityFramework.Entities;
using IdentityServer4.Saml.Models;
using Service = IdentityServer4.Saml.Models.Service;
using ServiceProvider = IdentityServer4.Saml.Models.ServiceProvider;

namespace IdentityServer4.Saml.EntityFramework.Mappers
{
    public static class ServiceProviderMappers
    {
        public static ServiceProvider ToModel(this Entities.ServiceProvider entity)
        {
            if (entity == null)
            {
                return null;
            }

            return new ServiceProvider
            {
                EntityId = entity.EntityId,
                RequireSamlMessageDestination = entity.RequireSamlMessageDestination,
                AssertionConsumerServices = ToModel(entity.AssertionConsumerServices),
                SingleLogoutServices = ToModel(entity.SingleLogoutServices),
                SigningCertificates = ToModel(entity.SigningCertificates),
                SignAssertions = entity.SignAssertions,
                EncryptAssertions = entity.EncryptAssertions,
                EncryptionCertificate = ToModel(entity.EncryptionCertificate),
                ClaimsMapping = ToModel(entity.ClaimsMapping),
                AllowIdpInitiatedSso = entity.AllowIdpInitiatedSso,
                RequireAuthenticationRequestsSigned = entity.RequireAuthenticationRequestsSigned
            };
        }

        /// <summary>
        /// Builds a new entity with new child rows; only the properties listed below are copied,
        /// and any other entity property keeps its default.
        /// </summary>
        public static Entities.ServiceProvider ToEntity(this ServiceProvider model)
        {
            if (model == null)
            {
                return null;
            }

            return new Entities.ServiceProvider
            {
                EntityId = model.EntityId,
                RequireSamlMessageDestination = model.RequireSamlMessageDestination,
                AssertionConsumerServices = ToAcsEntities(model.AssertionConsumerServices),
                SingleLogoutServices = ToSloEntities(model.SingleLogoutServices),
                SigningCertificates = ToEntity(model.SigningCertificates),
                SignAssertions = model.SignAssertions,
                EncryptAssertions = model.EncryptAssertions,
                EncryptionCertificate = ToEntity(model.EncryptionCertificate),
                ClaimsMapping = ToEntity(model.ClaimsMapping),
                AllowIdpInitiatedSso = model.AllowIdpInitiatedSso,
                RequireAuthenticationRequestsSigned = model.RequireAuthenticationRequestsSigned
            };
        }


        /// <summary>
        /// Assertion consumer rows and single logout rows both map to the same Service model, with
        /// binding, location, index and default flag copied unchanged.
        /// </summary>
        private static List<Service> ToModel(this IEnumerable<AssertionConsumerService> entities)
        {
            if (entities == null)
            {
                return new List<Service>();
            }

            return entities.Select(x => new Service
            {
                Binding = x.Binding,
                Location = x.Location,
                Index = x.Index,
                IsDefault = x.IsDefault
            }).ToList();
        }

        private static List<Service> ToModel(this IEnumerable<SingleLogoutService> entities)
        {
            if (entities == null)
            {
                return new List<Service>();
            }

            return entities.Select(x => new Service
            {
                Binding = x.Binding,
                Location = x.Location,
                Index = x.Index,
                IsDefault = x.IsDefault
            }).ToList();
        }

        private static Dictionary<string, string> ToModel(this IEnumerable<SamlClaimMap> entities)
        {
            if (entities == null)
            {
                return new Dictionary<string, string>();
            }

            // Duplicate OriginalClaimType values make ToDictionary throw an ArgumentException, so
            // each original claim type may appear only once per provider; rows (email→mail,
            // role→group) give {email: mail, role: group}.
            return entities.ToDictionary(x => x.OriginalClaimType, x => x.NewClaimType);
        }

        private static X509Certificate2 ToModel(this byte[] entity)
        {
            // An empty array counts as no certificate, so an unset value yields null instead of
            // failing in the constructor.
            if (entity == null || entity.Length == 0)
            {
                return null;
            }

            return new X509Certificate2(entity);
        }

        private static List<X509Certificate2> ToModel(this IList<SigningCertificate> entities)
        {
            if (entities == null)
            {
                return new List<X509Certificate2>();
            }

            // Rows whose bytes are null or empty map to null and are dropped here, so three rows
            // with one empty value give a two-item list.
            return entities.Select(x => x.Certificate.ToModel()).Where(x => x != null).ToList();
        }


        /// <summary>
        /// This method and ToSloEntities need separate names because both take
        /// IEnumerable&lt;Service&gt; and differ only in return type, which C# cannot overload on.
        /// </summary>
        private static List<AssertionConsumerService> ToAcsEntities(this IEnumerable<Service> models)
        {
            if (models == null)
            {
                return new List<AssertionConsumerService>();
            }

            return models.Select(x => new AssertionConsumerService
            {
                Binding = x.Binding,
                Location = x.Location,
                Index = x.Index,
                IsDefault = x.IsDefault
            }).ToList();
        }

        private static List<SingleLogoutService> ToSloEntities(this IEnumerable<Service> models)
        {
            if (models == null)
            {
                return new List<SingleLogoutService>();
            }

            return models.Select(x => new SingleLogoutService
            {
                Binding = x.Binding,
                Location = x.Location,
                Index = x.Index,
                IsDefault = x.IsDefault
            }).ToList();
        }

        private static List<SamlClaimMap> ToEntity(this IDictionary<string, string> entities)
        {
            if (entities == null)
            {
                return new List<SamlClaimMap>();
            }

            return entities.Select(x => new SamlClaimMap
            {
                OriginalClaimType = x.Key,
                NewClaimType = x.Value
            }).ToList();
        }

        private static byte[] ToEntity(this X509Certificate2 model)
        {
            if (model == null)
            {
                return null;
            }

            // Only the certificate's raw encoded data is kept, so a private key held by the model
            // is not persisted; ToModel later passes these bytes back to the X509Certificate2
            // constructor.
            return model.GetRawCertData();
        }

        private static List<SigningCertificate> ToEntity(this IList<X509Certificate2> models)
        {
            if (models == null)
            {
                return new List<SigningCertificate>();
            }

            // A null certificate in the list still yields a row, with null bytes, because ToEntity
            // returns null for it; the reading side then drops that row.
            return models.Select(x => new SigningCertificate { Certificate = x.ToEntity() }).Where(x => x != null).ToList();
        }
    }
}
