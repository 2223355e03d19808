/*
 * Positional record pairing a client identifier with its name.
 */
namespace GalviZa.Manager.BusinessLogic.Interfaces.Services;

public record SharedClientAuditInfo(string Identifier, string Name);
