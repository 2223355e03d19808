/*
 * Keeps a SAML 2.0 identity provider's handler options as one JSON string in the provider's
 * property bag, under the key SamlAuthenticationOptions, so they are stored with the rest of the
 * IdentityProvider record. The converters in SerializerOptions handle certificates, endpoints, the
 * options type itself and path strings.
 */
using Duende.IdentityServer.Models;
using Cydetra.AspNetCore.Authentication.Saml2p;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cydetra.Saml.DuendeIdentityServer.DynamicProviders;

public class SamlDynamicIdentityProvider : IdentityProvider
{
    public SamlDynamicIdentityProvider()
        : base("saml2p")
    {
    }

    public SamlDynamicIdentityProvider(IdentityProvider other)
        : base("saml2p", other)
    {
    }

    public Saml2pAuthenticationOptions? SamlAuthenticationOptions
    {
        // Each read deserializes again, so changes made to the returned object are lost unless it
        // is assigned back through the setter.
        get => DeserializeOptions(this["SamlAuthenticationOptions"]);
        // Assigning null throws ArgumentNullException from SerializeOptions; the null-forgiving
        // operator only silences the compiler.
        set => this["SamlAuthenticationOptions"] = SerializeOptions(value!);
    }

    public static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        
        ReferenceHandler = ReferenceHandler.IgnoreCycles,

        Converters =
        {
            new X509Certificate2Converter(),
            new SamlEndpointConverter(),
            new Saml2pAuthenticationOptionsConverter(),
            new PathStringConverter()
        }
    };

    private Saml2pAuthenticationOptions? DeserializeOptions(string? serializedOptions)
    {
        // A missing, empty or whitespace-only stored value reads back as null.
        if (string.IsNullOrWhiteSpace(serializedOptions))
        {
            return default;
        }

        return JsonSerializer.Deserialize<Saml2pAuthenticationOptions>(serializedOptions, SerializerOptions);
    }

    private string SerializeOptions(Saml2pAuthenticationOptions samlAuthenticationOptions)
    {
        ArgumentNullException.ThrowIfNull(samlAuthenticationOptions);
        return JsonSerializer.Serialize(samlAuthenticationOptions, SerializerOptions);
    }
}
