/*
 * Serializes and deserializes objects with one of two JSON libraries, picked by the assembly-name
 * string of a type. Types whose assembly is in NewtonsoftConvertedTypes go through Newtonsoft.Json
 * with custom converters. All others go through System.Text.Json with
 * SamlDynamicIdentityProvider.SerializerOptions. Serialization tests the runtime type of the
 * object and deserialization tests the generic type argument, so the same data can take different
 * paths in the two directions.
 */
using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra.JsonConverters;
using GalviZa.Manager.BusinessLogic.Logic.Extensions;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Newtonsoft.Json;
using Cydetra.DynamicAuthenticationProviders.Serializers;
using Cydetra.Saml.DuendeIdentityServer.DynamicProviders;

namespace GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;

public static class CydetraDynamicAuthSerializationSettings
{
    /// <summary>
    /// Matching is by assembly, not by exact type, so any type from one of these assemblies takes
    /// the Newtonsoft path.
    /// </summary>
    private static readonly List<string> NewtonsoftConvertedTypes = [
        typeof(OpenIdConnectOptions).AssemblyNameWithoutVersion(),
        typeof(OpenIdConnectOptionsExtended).AssemblyNameWithoutVersion(),
        typeof(OpenIdConnectOptionsLiteExtended).AssemblyNameWithoutVersion()
    ];

    /// <summary>
    /// Null members are left out of the output.
    /// </summary>
    private static readonly JsonSerializerSettings NewtonsoftSettings = new()
    {
        NullValueHandling = NullValueHandling.Ignore,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        Converters =
        {
            new OpenIdConnectOptionsConverter(),
            new OpenIdConnectOptionsExtendedConverter(),
            new JsonElementDictionaryConverter()
        }
    };

    public static string? SerializeObject<TObject>(TObject obj)
    {
        if (obj == null)
        {
            // Null becomes an empty string, which DeserializeObject turns back into default.
            return String.Empty;
        }

        if (!NewtonsoftConvertedTypes.Contains(obj.GetType().AssemblyNameWithoutVersion()))
        {
            return System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), SamlDynamicIdentityProvider.SerializerOptions);
        }

        return JsonConvert.SerializeObject(obj, NewtonsoftSettings);
    }

    public static TObject? DeserializeObject<TObject>(string? json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return default;
        }

        if (!NewtonsoftConvertedTypes.Contains(typeof(TObject).AssemblyNameWithoutVersion()))
        {
            return System.Text.Json.JsonSerializer.Deserialize<TObject>(json, SamlDynamicIdentityProvider.SerializerOptions);
        }


        return JsonConvert.DeserializeObject<TObject>(json, NewtonsoftSettings);
    }
}
