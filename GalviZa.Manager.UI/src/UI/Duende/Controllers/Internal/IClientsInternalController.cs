/*
 * Declares async client actions returning IActionResult: create, clone, update, delete, lookup,
 * paging and client secrets.
 */
using Microsoft.AspNetCore.Mvc;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

public interface IClientsInternalController
{
    Task<IActionResult> Create(CreateClientDto client);
    Task<IActionResult> Clone(string id, CloneClientDto cloneClientDto);
    Task<IActionResult> Delete(string id);
    Task<IActionResult> GetById(string id);
    /// <summary>
    /// Paging defaults to page 1 with 25 items; name is optional.
    /// </summary>
    Task<IActionResult> Get(int page = 1, int pageSize = 25, string? name = null);
    Task<IActionResult> Update(string id, ClientDto client);

    /// <summary>
    /// Secrets are addressed by the client id plus an integer secret id.
    /// </summary>
    Task<IActionResult> AddSecret(string id, CreateSecretDto secret);
    Task<IActionResult> UpdateSecret(string id, int secretId, SecretDto secret);
    Task<IActionResult> DeleteSecret(string id, int secretId);
}
