/*
 * Adds a CreateUser tool on top of every inherited user tool, and this variant lets the caller
 * supply a password. It forwards to the shared service through the same ExecuteMcpTool wrapper as
 * the base tools.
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
public class DevUsersMcpTools : BaseUsersMcpTools
{
    public DevUsersMcpTools(IUsersMcpToolInternal usersToolInternal) : base(usersToolInternal)
    {
    }

    [McpServerTool(Title = "Create user"), Description("Create a new user")]
    public Task<IActionResult> CreateUser([Description("Username")] string username, [Description("First name")] string firstName,
        [Description("Last name")] string lastName, [Description("Email")] string email = null, [Description("Password")] string password = null,
        [Description("Claims")] List<ClaimMcpDto> claims = null)
    {
        // The password is forwarded as given, null when omitted. The sixth argument is always a
        // new empty list, so callers cannot fill it from here.
        return ExecuteMcpTool(() => { return usersToolInternal.CreateUser(username, password, email, firstName, lastName, new List<string>(), claims); });
    }
}
