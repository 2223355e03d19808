/*
 * Declares reading and updating a WS-Federation relying party by id.
 */
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace GalviZa.Manager.UI.Duende.Controllers.Internal;

public interface IWsFedRelyingPartyInternalController
{
    Task<IActionResult> GetRelyingParty(string id);
    /// <summary>
    /// The update body is typed as object.
    /// </summary>
    Task<IActionResult> UpdateRelyingParty(string id, object relyingPartyDto);
}
