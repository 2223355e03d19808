/*
 * Adds a CreateUser tool on top of every inherited user tool, with no password parameter. It
 * otherwise matches the Dev variant's call to the shared service.
 */
using GalviZa.Manager.BusinessLogic.MCP.Dtos;
using GalviZa.Manager.UI.MCP.Tools.Internal;
using Microsoft.AspNetCore.Mvc;
using ModelContextProtocol.Server;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace GalviZa.Manager.UI.MCP.Tools;

[McpServerToolType]
public class ProductionUsersMcpTools : BaseUsersMcpTools
{
    public ProductionUsersMcpTools(IUsersMcpToolInternal usersToolInternal) : base(usersToolInternal)
    {
    }

    [McpServerTool(Title = "Create user"), Description("Create a new user")]
    public Task<IActionResult> CreateUser([Description("Username")] string username, [Description("First name")] string firstName,
        [Description("Last name")] string lastName, [Description("Email")] string email = null,
        [Description("Claims")] List<ClaimMcpDto> claims = null)
    {
        // A null password is always passed, so users made through this tool get none from the
        // caller. The sixth argument is a new empty list, as in the Dev variant.
        return ExecuteMcpTool(() => { return usersToolInternal.CreateUser(username, null, email, firstName, lastName, new List<string>(), claims); });
    }
}
