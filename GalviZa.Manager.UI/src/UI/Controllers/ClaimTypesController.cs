using GalviZa.Manager.Models;
using GalviZa.Manager.UI.Controllers.Internal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.UI.Controllers
{
    /// <summary>
    /// API Controller for claim types.
    /// </summary>
    [Route("[controller]")]
    public class ClaimTypesController : ControllerBase
    {
        /// <summary>
        /// Every endpoint hands its work to this internal controller, which builds the full HTTP
        /// result, status codes included.
        /// </summary>
        private IClaimTypesInternalController _claimTypesInternalController;
        /// <summary>
        /// Constructor
        /// </summary>
        public ClaimTypesController(IClaimTypesInternalController claimTypesInternalController)
        {
            _claimTypesInternalController = claimTypesInternalController;
        }

        /// <summary>
        /// Creates a new claim type.
        /// </summary>
        /// <param name="claimTypeDto">Claim type DTO.</param>
        /// <returns>OK with claim type in the result.
        /// BadRequest if there is a problem.
        /// A status of 409 is returned (without a body) if the name already exists.
        /// </returns>
        [HttpPost]
        [ProducesResponseType(typeof(ClaimTypeDto), 201)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public Task<IActionResult> Create([FromBody] CreateClaimTypeDto claimTypeDto)
        {
            return _claimTypesInternalController.Create(claimTypeDto);
        }

        /// <summary>
        /// Deletes an existing claim type.
        /// </summary>
        /// <param name="id">ID of claim type to delete.</param>
        /// <returns>Status code</returns>
        [HttpDelete("{id}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        [Produces("application/json")]
        public Task<IActionResult> Delete([FromRoute] string id)
        {
            return _claimTypesInternalController.Delete(id);
        }

        /// <summary>
        /// Gets all the claim types with ability to filter on the name and order the result set.
        /// </summary>
        /// <returns>Set of claim types.</returns>
        [HttpGet]
        [ProducesResponseType(typeof(List<ClaimTypeDto>), 200)]
        [Produces("application/json")]
        public Task<IActionResult> Get([FromQuery] string name = null, [FromQuery] string sort = null)
        {
            return _claimTypesInternalController.Get(name, sort);
        }

        /// <summary>
        /// Same filter and sort inputs as Get, but the response uses the lighter DTO shape.
        /// </summary>
        [HttpGet("claimtypeslightweight")]
        [ProducesResponseType(typeof(List<ClaimTypeLightweightDto>), 200)]
        [Produces("application/json")]
        public Task<IActionResult> GetLightweight([FromQuery] string name = null, [FromQuery] string sort = null)
        {
            return _claimTypesInternalController.GetLightweight(name, sort);
        }

        /// <summary>
        /// A null resultThreshold is passed on unchanged, and the internal controller decides what
        /// it means.
        /// </summary>
        [HttpGet("allowedvalues/{id}")]
        [ProducesResponseType(typeof(List<ClaimTypeAllowedValues>), 200)]
        [Produces("application/json")]
        public Task<IActionResult> GetClaimTypeAllowedValues([FromRoute] string id, [FromQuery] string query = null, [FromQuery] int? resultThreshold = null)
        {
            return _claimTypesInternalController.GetClaimTypeAllowedValues(id, query, resultThreshold);
        }

        /// <summary>
        /// Gets an existing claim type.
        /// </summary>
        /// <param name="id">ID of claim type to get.</param>
        /// <returns>OK with claim type in the result.
        /// BadRequest if there is a problem.
        /// NotFound if the claim type id cannot be found.
        /// </returns>
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(ClaimTypeDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        public Task<IActionResult> GetById([FromRoute] string id)
        {
            return _claimTypesInternalController.GetById(id);
        }

        /// <summary>
        /// Updates an exiting claim type.
        /// </summary>
        /// <param name="id">ID of claim type to update.</param>
        /// <param name="claimType">Claim type to update.</param>
        /// <returns>OK with claim type in the result.
        /// BadRequest if there is a problem.
        /// NotFound if the claim type id cannot be found.
        /// A status of 409 is returned (without a body) if the name already exists.
        /// </returns>
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(ClaimTypeDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [Produces("application/json")]
        public Task<IActionResult> Update([FromRoute] string id, [FromBody] ClaimTypeDto claimType)
        {
            return _claimTypesInternalController.Update(id, claimType);
        }
    }
}
