/*
 * Stores SAML authentication options on an identity provider record as a JSON string property. The
 * SamlAuthenticationOptions property serializes on set and deserializes on get. Both directions
 * use shared serializer options whose converters handle certificates, endpoints, path strings and
 * the options type itself. Each get returns a new object, so changes to it persist only when it is
 * assigned back.
 */
using System;
using System.Text.Json;
using Duende.IdentityServer.Models;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders.Serializers;
using Cydetra.AspNetCore.Authentication.Saml2p;

namespace GalviZa.Manager.BusinessLogic.Models.Duende;

public class SamlIdentityProvider : IdentityProvider
{
    /// <summary>
    /// Null values are left out of the JSON, and reference cycles are cut instead of causing an
    /// exception.
    /// </summary>
    public static readonly JsonSerializerOptions SerializerOptions =
        new JsonSerializerOptions
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.IgnoreCycles,
            Converters = { new X509Certificate2Converter(), new SamlEndpointConverter(), new Saml2pAuthenticationOptionsConverter(), new PathStringConverter() }
        };

    /// <summary>
    /// Initializes a new instance of the <see cref="SamlIdentityProvider"/> class.
    /// </summary>
    /// <param name="scheme">The scheme.</param>
    public SamlIdentityProvider(string scheme) : base(scheme, "saml2p")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SamlIdentityProvider"/> class.
    /// </summary>
    public SamlIdentityProvider(IdentityProvider existing) : base("saml2p", existing)
    {
    }

    public Saml2pAuthenticationOptions SamlAuthenticationOptions
    {
        get => DeserializeOptions(GetProperty("SamlAuthenticationOptions"));
        set => SetProperty("SamlAuthenticationOptions", SerializeOptions(value));
    }

    /// <summary>
    /// A missing or whitespace-only property gives null instead of a parse error.
    /// </summary>
    private Saml2pAuthenticationOptions DeserializeOptions(string serializedOptions)
    {
        if (!string.IsNullOrWhiteSpace(serializedOptions))
        {
            return JsonSerializer.Deserialize<Saml2pAuthenticationOptions>(serializedOptions, SerializerOptions);
        }

        return null;
    }

    private string SerializeOptions(Saml2pAuthenticationOptions samlAuthenticationOptions)
    {
        // Assigning null throws, so this setter cannot clear the stored options.
        ArgumentNullException.ThrowIfNull(samlAuthenticationOptions);
        return JsonSerializer.Serialize(samlAuthenticationOptions, SerializerOptions);
    }
}
