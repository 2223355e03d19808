/*
 * Lets System.Text.Json store X509Certificate2 values as Base64 strings. The factory hands out
 * InnerConverter for the exact X509Certificate2 type only. Write exports a certificate as PKCS#12
 * when it holds a private key and as a bare certificate otherwise, and Read loads either form
 * back.
 */
using Duende.IdentityServer.Models;
using Cydetra.AspNetCore.Authentication.Saml2p;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers;

/// <inheritdoc />
public class X509Certificate2Converter : JsonConverterFactory
{
    /// <inheritdoc />
    public override bool CanConvert(Type typeToConvert)
    {
        return typeToConvert == typeof(X509Certificate2);
    }

    /// <inheritdoc />
    public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        return new InnerConverter();
    }

    private sealed class InnerConverter : JsonConverter<X509Certificate2>
    {
        public override X509Certificate2? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return null;

            var pfxdata = JsonSerializer.Deserialize<string>(ref reader, options);

            if (string.IsNullOrWhiteSpace(pfxdata))
                return null;

            // Text that is not valid Base64 throws FormatException here, and it is not caught.
            var rawData = Convert.FromBase64String(pfxdata);

            // macOS uses the default key set because ephemeral key sets are not supported there.
            // Elsewhere the keys stay in memory and remain exportable, so Write can export them as
            // PKCS#12 again.
            var flags = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                ? X509KeyStorageFlags.DefaultKeySet
                : X509KeyStorageFlags.EphemeralKeySet | X509KeyStorageFlags.Exportable;

            try
            {
                // Write exports without a password, and this load passes an empty one. Bytes that
                // hold a bare certificate rather than PKCS#12 make this throw
                // CryptographicException and fall through to LoadCertificate.
                return X509CertificateLoader.LoadPkcs12(rawData, string.Empty, flags);
            }
            catch (CryptographicException)
            {
                return X509CertificateLoader.LoadCertificate(rawData);
            }
        }

        public override void Write(Utf8JsonWriter writer, X509Certificate2? value, JsonSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            var pfxBase64String = Convert.ToBase64String(value.Export(value.HasPrivateKey ? X509ContentType.Pfx : X509ContentType.Cert));
            JsonSerializer.Serialize(writer, pfxBase64String, options);
        }
    }
}
