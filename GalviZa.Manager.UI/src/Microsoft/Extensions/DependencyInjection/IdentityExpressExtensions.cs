using System.Text.Json;
using System.Text.Json.Serialization;
using GalviZa.Manager.BusinessLogic.Converters;
using GalviZa.Manager.Formatters;
using Microsoft.AspNetCore.Mvc;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// The MVC and JSON settings the console has whatever its platform; the platform's
    /// AddMvcAndFormatters puts its own formatters in front of these.
    /// </summary>
    public static class IdentityExpressExtensions
    {
        /// <summary>Certificates uploaded as files or as base64 text (SAML and dynamic providers); the models' validation.</summary>
        public static void AddCommonMvc(MvcOptions options)
        {
            options.InputFormatters.Insert(0, new X509CertificateInputFormatter());
            options.InputFormatters.Insert(0, new X509CertificateBase64InputFormatter());
            // Only a model's own [Required] makes a field required: the models are written without
            // nullable annotations, which the build's annotations context would read as required.
            options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
        }

        /// <summary>camelCase names, nulls left out, and key/value collections as the console writes them.</summary>
        public static void AddCommonJsonOptions(JsonOptions options)
        {
            options.JsonSerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            options.JsonSerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            options.JsonSerializerOptions.Converters.Add(new ReadOnlyCollectionOfKeyValuePairConverter());
        }
    }
}
