/*
 * Checks incoming clients asynchronously against the list of clients already in the system,
 * returning an IdentityResult.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import.Validators
{
    public interface IClientImportValidator
    {
        Task<IdentityResult> ValidateClients(List<ImportExportClient> clients, List<ImportExportClient> currentSystemClients);
    }
}
