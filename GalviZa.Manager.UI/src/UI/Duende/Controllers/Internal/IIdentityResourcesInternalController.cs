/*
 * Declares async identity resource actions: create, delete, lookup by id, listing optionally by
 * name, and update.
 */
using Microsoft.AspNetCore.Mvc;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

public interface IIdentityResourcesInternalController
{
    Task<IActionResult> Create(CreateIdentityResourceDto resource);
    Task<IActionResult> Delete(string id);
    Task<IActionResult> GetById(string id);
    Task<IActionResult> Get(string? name = null);
    /// <summary>
    /// The resource body defaults to null.
    /// </summary>
    Task<IActionResult> Update(string id, IdentityResourceDto resource = null);
}
