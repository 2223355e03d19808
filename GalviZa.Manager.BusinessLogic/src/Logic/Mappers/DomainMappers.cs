using System.Security.Cryptography;
using System.Text;
using GalviZa.Manager.BusinessLogic.Entities.IdentityServer;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers;

/// <summary>
/// Platform-neutral mappings: secret hashing, the console's extended rows for clients and
/// resources, and secrets from the console's DTOs to the service model.
/// </summary>
public static class DomainMappers
{
    /// <summary>
    /// Shared secrets are stored as the Base64 SHA-256 of their UTF-8 text, the form the identity
    /// server compares against; other secret types (certificate names, thumbprints, keys) are stored
    /// as given.
    /// </summary>
    public static string HashSecret(string value, string type)
    {
        if (value == null || !string.Equals(type, "SharedSecret", StringComparison.OrdinalIgnoreCase))
        {
            return value;
        }

        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
    }

    public static ExtendedClient ToExtendedClient(this Client client, ILookupNormalizer normalizer) => new()
    {
        Id = client.Id,
        ClientId = client.ClientId,
        NormalizedClientId = normalizer.NormalizeName(client.ClientId),
        NormalizedClientName = normalizer.NormalizeName(client.ClientName),
        Description = client.Description,
        Reserved = client.NonEditable,
        ClientType = client.ClientType
    };

    public static ExtendedApiResource ToExtendedApiResource(this ApiResource resource, ILookupNormalizer normalizer) => new()
    {
        Id = resource.Id,
        ApiResourceName = resource.Name,
        NormalizedName = normalizer.NormalizeName(resource.Name),
        Reserved = resource.NonEditable
    };

    public static ExtendedIdentityResource ToExtendedIdentityResource(this IdentityResource resource, ILookupNormalizer normalizer) => new()
    {
        Id = resource.Id,
        IdentityResourceName = resource.Name,
        NormalizedName = normalizer.NormalizeName(resource.Name),
        Reserved = resource.NonEditable
    };

    /// <summary>
    /// A client secret given in plain text with an import; the client store hashes it when the
    /// client is added.
    /// </summary>
    public static Secret ToImportServiceSecret(PlainTextSecret secret) => new()
    {
        Type = secret.Type,
        Value = secret.Value,
        Description = secret.Description,
        Expiration = secret.Expiration,
        Created = secret.Created
    };

    /// <summary>
    /// A protected resource secret given in plain text with an import, hashed here: the resource
    /// store keeps resource secrets as given.
    /// </summary>
    public static Secret ToClientServiceSecret(PlainTextSecret secret)
    {
        var result = ToImportServiceSecret(secret);
        result.Value = HashSecret(secret.Value, secret.Type?.Replace(" ", ""));
        return result;
    }

    public static Secret ToService(this CreateSecretDto secret) => new()
    {
        Type = secret.Type,
        Value = secret.Value,
        Description = secret.Description,
        Expiration = secret.Expiration,
        Created = secret.Created
    };

    public static Secret ToService(this SecretDto secret) => new()
    {
        Id = secret.Id,
        Type = secret.Type,
        Value = secret.Value,
        Description = secret.Description,
        Expiration = secret.Expiration,
        Created = secret.Created
    };
}
