using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace Cydetra.DynamicAuthenticationProviders.Saml.Serializers;

/// <summary>
/// Writes a certificate as base64: PKCS#12 without a password when it holds a private key (a
/// signing or decryption certificate needs it back), the bare certificate otherwise.
/// </summary>
public class X509Certificate2Converter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(X509Certificate2);
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		var certificate = (X509Certificate2)value!;
		writer.WriteValue(Convert.ToBase64String(certificate.Export(certificate.HasPrivateKey ? X509ContentType.Pfx : X509ContentType.Cert)));
	}

	public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
	{
		var data = reader.Value as string;
		if (string.IsNullOrWhiteSpace(data))
		{
			return null;
		}

		var raw = Convert.FromBase64String(data);
		try
		{
			return X509CertificateLoader.LoadPkcs12(raw, string.Empty, X509KeyStorageFlags.EphemeralKeySet | X509KeyStorageFlags.Exportable);
		}
		catch (CryptographicException)
		{
			return X509CertificateLoader.LoadCertificate(raw);
		}
	}
}
