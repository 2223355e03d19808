using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Cydetra.Saml.Exceptions;
using Cydetra.Saml.Extensions;
using Cydetra.Saml.TokenHandling;

namespace Cydetra.Saml.Services;

/// <summary>
/// Decrypts an EncryptedAssertion or EncryptedID: the session key is unwrapped with the RSA
/// private key, then the data is decrypted with AES-CBC or AES-GCM. Failures throw
/// SamlDecryptionException.
/// </summary>
public class SamlDecryptionService : ISamlDecryptionService
{
    private const string XmlEncNamespace = "http://www.w3.org/2001/04/xmlenc#";

    public Task<XmlElement> DecryptXml(XmlElement encryptedElement, RSA privateKey)
    {
        ArgumentNullException.ThrowIfNull(encryptedElement);
        if (privateKey == null)
        {
            throw new SamlDecryptionException("No private key to decrypt with");
        }

        var encryptedData = GetEncryptedData(encryptedElement);
        try
        {
            return Task.FromResult(encryptedData.EncryptionMethod?.KeyAlgorithm switch
            {
                EncryptedXml.XmlEncAES128Url or EncryptedXml.XmlEncAES192Url or EncryptedXml.XmlEncAES256Url => DecryptAesCbc(encryptedData, privateKey),
                "http://www.w3.org/2009/xmlenc11#aes128-gcm" or "http://www.w3.org/2009/xmlenc11#aes256-gcm" => DecryptAesGcm(encryptedData, privateKey),
                var algorithm => throw new SamlDecryptionException($"Unsupported encryption algorithm '{algorithm}'")
            });
        }
        catch (CryptographicException e)
        {
            throw new SamlDecryptionException("Unable to decrypt", e);
        }
    }

    /// <summary>
    /// EncryptedKey elements beside EncryptedData, rather than inside its KeyInfo, are attached to
    /// it so the session key is found.
    /// </summary>
    private static EncryptedData GetEncryptedData(XmlElement encryptedElement)
    {
        var encryptedDataElement = encryptedElement["EncryptedData", XmlEncNamespace]
                                   ?? throw new SamlDecryptionException("Encrypted element is missing its EncryptedData");
        var encryptedData = new EncryptedData();
        encryptedData.LoadXml(encryptedDataElement);

        foreach (var keyElement in encryptedElement.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == "EncryptedKey" && x.NamespaceURI == XmlEncNamespace))
        {
            var encryptedKey = new EncryptedKey();
            encryptedKey.LoadXml(keyElement);
            encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
        }

        return encryptedData;
    }

    private static XmlElement DecryptAesCbc(EncryptedData encryptedData, RSA privateKey)
    {
        var document = XmlExtensions.Create();
        document.LoadXml(new EncryptedDataSerializer().ToXml(encryptedData).OuterXml);
        new RsaEncryptedXml(document, privateKey).DecryptDocument();
        return document.DocumentElement;
    }

    /// <summary>
    /// The cipher value is the 96-bit nonce, the ciphertext and the 128-bit tag.
    /// </summary>
    private static XmlElement DecryptAesGcm(EncryptedData encryptedData, RSA privateKey)
    {
        var encryptedKey = encryptedData.KeyInfo.OfType<KeyInfoEncryptedKey>().FirstOrDefault()?.EncryptedKey
                           ?? throw new SamlDecryptionException("Could not find the encrypted session key");
        var sessionKey = EncryptedXml.DecryptKey(encryptedKey.CipherData.CipherValue, privateKey, UsesOaep(encryptedKey));

        const int nonceSize = 12, tagSize = 16;
        var value = encryptedData.CipherData.CipherValue;
        if (value.Length < nonceSize + tagSize)
        {
            throw new SamlDecryptionException("Encrypted data is too short");
        }

        var plainText = new byte[value.Length - nonceSize - tagSize];
        using (var aes = new AesGcm(sessionKey, tagSize))
        {
            aes.Decrypt(value.AsSpan(0, nonceSize), value.AsSpan(nonceSize, plainText.Length), value.AsSpan(value.Length - tagSize), plainText);
        }

        return Encoding.UTF8.GetString(plainText).CreateFromString().DocumentElement;
    }

    /// <summary>
    /// OAEP for rsa-oaep-mgf1p and xmlenc11#rsa-oaep; any other key algorithm gets PKCS#1 v1.5.
    /// </summary>
    private static bool UsesOaep(EncryptedKey encryptedKey) =>
        encryptedKey.EncryptionMethod?.KeyAlgorithm is EncryptedXml.XmlEncRSAOAEPUrl or "http://www.w3.org/2009/xmlenc11#rsa-oaep";

    private sealed class RsaEncryptedXml : EncryptedXml
    {
        private readonly RSA privateKey;

        public RsaEncryptedXml(XmlDocument document, RSA privateKey) : base(document)
        {
            this.privateKey = privateKey;
        }

        public override byte[] DecryptEncryptedKey(EncryptedKey encryptedKey) =>
            DecryptKey(encryptedKey.CipherData.CipherValue, privateKey, UsesOaep(encryptedKey));
    }
}
