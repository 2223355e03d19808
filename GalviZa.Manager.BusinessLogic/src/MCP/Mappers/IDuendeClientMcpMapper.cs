/*
 * Maps a DuendeClient to a BaseClientMcpDto asynchronously, with a caller-supplied warnings list
 * passed alongside it.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.MCP.Models.Client;

namespace GalviZa.Manager.BusinessLogic.MCP.Mappers;

public interface IDuendeClientMcpMapper
{
    Task<BaseClientMcpDto> MapToMcpDto(DuendeClient clientSource, List<string> warnings);
}
