/*
 * Updates a client's WS-Federation relying party settings from an MCP section, asynchronously.
 */
using GalviZa.Manager.BusinessLogic.MCP.Models.Client.Update;

namespace GalviZa.Manager.BusinessLogic.MCP.Services;

public interface IWsFedMcpValidator
{
    Task UpdateRelyingParty(Entities.Services.Client client, UpdateRelyingPartyMcpDto relyingPartySection);
}
