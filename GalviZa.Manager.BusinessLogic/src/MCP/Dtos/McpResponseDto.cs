/*
 * Wraps a tool result together with optional warning messages for JSON output.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GalviZa.Manager.BusinessLogic.MCP.Dtos;

public class McpResponseDto
{

    public McpResponseDto(object result, List<string> warnings = null)
    {
        Result = result;
        // A null or empty list leaves Warnings null, so the JsonIgnore rule drops the property
        // from the serialized output.
        if (warnings != null && warnings.Count > 0)
        {
            Warnings = warnings;
        }
    }
    public object Result { get; set; }
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public List<string>? Warnings { get; set; }

}
