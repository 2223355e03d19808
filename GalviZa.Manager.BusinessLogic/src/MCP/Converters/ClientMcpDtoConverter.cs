/*
 * Writes any BaseClientMcpDto using its runtime subtype, so the JSON carries that subtype's
 * properties; reading is refused. Write copies the caller's options, sets a default reflection
 * resolver, and re-adds every converter except this one. It then serialises the value through a
 * variable typed as the concrete class.
 */
using GalviZa.Manager.BusinessLogic.MCP.Models.Client;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace GalviZa.Manager.BusinessLogic.MCP.Converters;

public class ClientMcpDtoConverter : JsonConverter<BaseClientMcpDto>
{
    public override BaseClientMcpDto Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        throw new NotSupportedException("Deserialization of client MCP DTOs is not supported.");
    }

    public override void Write(Utf8JsonWriter writer, BaseClientMcpDto value, JsonSerializerOptions options)
    {
        // A copy is needed because options become read-only once used, and changing the shared
        // instance would affect every other caller.
        var workingOptions = new JsonSerializerOptions(options);
        // Stop us wanting to perpetually ask for concrete types to be converted!
        workingOptions.TypeInfoResolver = new DefaultJsonTypeInfoResolver();

        // the converter special handling is so it doesn't go into an infinite loop.
        workingOptions.Converters.Clear();
        foreach (var c in options.Converters)
        {
            // Compares the exact type, so only this converter is dropped. Keeping it would make
            // the inner Serialize call come straight back into Write.
            if (c.GetType() != typeof(ClientMcpDtoConverter)) 
            {
                workingOptions.Converters.Add(c);
            }
        }

        // Each case hands the serializer a variable of the concrete static type, so that type's
        // contract is used. The default case serialises with the declared base type.
        switch (value)
        {
            case ClientMcpDto x:
                JsonSerializer.Serialize(writer, x, workingOptions);
                break;
            case ServerSideClientMcpDto x:
                JsonSerializer.Serialize(writer, x, workingOptions);
                break;
            case MachineClientMcpDto x:
                JsonSerializer.Serialize(writer, x, workingOptions);
                break;
            case CibaClientMcpDto x:
                JsonSerializer.Serialize(writer, x, workingOptions);
                break;
            case NativeClientMcpDto x:
                JsonSerializer.Serialize(writer, x, workingOptions);
                break;
            case DeviceClientMcpDto x:
                JsonSerializer.Serialize(writer, x, workingOptions);
                break;
            case BrowserClientMcpDto x:
                JsonSerializer.Serialize(writer, x, workingOptions);
                break;
            case LegacyClientMcpDto x:
                JsonSerializer.Serialize(writer, x, workingOptions);
                break;
            case SamlClientMcpDto x:
                JsonSerializer.Serialize(writer, x, workingOptions);
                break;
            case WsFedClientMcpDto x:
                JsonSerializer.Serialize(writer, x, workingOptions);
                break;
            default:
                JsonSerializer.Serialize(writer, value, workingOptions);
                break;
        }
    }
}
