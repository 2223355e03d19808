/*
 * Asynchronously validates imported clients, given the clients currently in the system, and
 * returns an IdentityResult.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators;

public interface IClientImportValidator
{
    Task<IdentityResult> ValidateClients(List<ImportExportClient> clients, List<ImportExportClient> currentSystemClients);
}
