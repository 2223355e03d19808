/*
 * Runs a tool's work and rethrows any exception it raises as an McpException built from the
 * message alone, dropping the original type and stack trace.
 */
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol;

namespace GalviZa.Manager.UI.MCP.Tools
{
    public class BaseMcpTools
    {
        public async Task<IActionResult> ExecuteMcpTool(Func<Task<IActionResult>> actionToProcess)
        {
            try
            {
                return await actionToProcess();
            }
            catch (Exception e)
            {
                throw new McpException(e.Message);
            }
        }
    }
}
