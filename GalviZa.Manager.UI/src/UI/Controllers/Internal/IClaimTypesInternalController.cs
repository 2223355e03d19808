/*
 * Declares claim type endpoints: create, delete, update, fetch by id, list in full or lightweight
 * form with an optional name filter and sort, and query a claim type's allowed values with an
 * optional threshold.
 */
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc;

namespace GalviZa.Manager.UI.Controllers.Internal;

public interface IClaimTypesInternalController
{
    Task<IActionResult> Create(CreateClaimTypeDto claimTypeDto);
    Task<IActionResult> Delete(string id);
    Task<IActionResult> Get(string? name = null, string? sort = null);
    Task<IActionResult> GetLightweight(string? name = null, string? sort = null);
    Task<IActionResult> GetClaimTypeAllowedValues(string id, string? query = null, int? threshold = null);
    Task<IActionResult> GetById(string id);
    Task<IActionResult> Update(string id, ClaimTypeDto claimType);
}
