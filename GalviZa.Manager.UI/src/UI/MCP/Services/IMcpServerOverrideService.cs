/*
 * Each method takes a list of Model Context Protocol server tools, resources or prompts and
 * returns a list of the same kind.
 */
using ModelContextProtocol.Server;
using System.Collections.Generic;

namespace GalviZa.Manager.UI.MCP.Services;

public interface IMcpServerOverrideService
{
    List<McpServerTool> OverrideTools(List<McpServerTool> tools);
    List<McpServerResource> OverrideResources(List<McpServerResource> resources);
    List<McpServerPrompt> OverridePrompts(List<McpServerPrompt> prompts);
}
