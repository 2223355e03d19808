namespace GalviZa.Manager.Controllers
{
    using GalviZa.Manager.Api;
    using GalviZa.Manager.BusinessLogic.Services.Auditing;
    using GalviZa.Manager.Auditing;
    using GalviZa.Manager.Authorization;
    using GalviZa.Manager.BusinessLogic.Constants;
    using GalviZa.Manager.BusinessLogic.Entities.Services;
    using GalviZa.Manager.BusinessLogic.Interfaces.Services;
    using GalviZa.Manager.BusinessLogic.Logic.Services;
    using GalviZa.Manager.Mappers;
    using GalviZa.Manager.Models;
    using Microsoft.AspNetCore.Mvc;
    using Cydetra.CustomIdentity.Exceptions;
    using CYDETRA.Audit;

    /// <summary>
    /// Exposes CRUD operations for interacting directly with <see cref="ClaimType"/>s from an implied <see cref="IClaimStore{TClaim}"/> through the API.
    /// </summary>
    [Route("[controller]")]
    // Another generation: its routes are served by GalviZa.Manager.UI.Controllers.ClaimTypesController, which hands its work to this class as IClaimTypesInternalController.
    [NonController]
    public class ClaimTypesController : IdentityStoreController, UI.Controllers.Internal.IClaimTypesInternalController
    {
        private readonly IClaimTypeService service;
        private readonly IRecordAuditEventsService audit;
        private readonly IAuditDescriptionService auditDescription;
        private readonly IAuthorizationHandler authorizationHandler;
        private readonly ILogger<ClaimTypesController> logger;

        /// <summary>
        /// Instantiate a new instance of the <see cref="ClaimTypesController"/>.
        /// </summary>
        /// <param name="service">The <see cref="IClaimTypeService"/> for interacting with implied <see cref="ClaimType"/>'s <see cref="IClaimStore{TClaim}"/>.</param>
        /// <param name="audit">The service to record audit events.</param>
        /// <param name="auditDescription">The description service used to build human-readable audit information.</param>
        /// <param name="authorizationHandler">Authorization rules on who is permitted to call this controller.</param>
        /// <param name="logger">The injected logger instance.</param>
        public ClaimTypesController(
            IClaimTypeService service,
            IRecordAuditEventsService audit,
            IAuditDescriptionService auditDescription,
            IAuthorizationHandler authorizationHandler,
            ILogger<ClaimTypesController> logger)
        {
            // Fail at construction rather than on the first request if the DI container supplies
            // no instance.
            this.service = service ?? throw new ArgumentNullException(nameof(service));
            // Unlike the other dependencies, audit and auditDescription are not null-checked, yet
            // every action path dereferences audit.
            this.audit = audit;
            this.auditDescription = auditDescription;
            this.authorizationHandler = authorizationHandler ?? throw new ArgumentNullException(nameof(authorizationHandler));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Create a new <see cref="ClaimType"/>.
        /// </summary>
        /// <param name="claimTypeDto">The <see cref="ClaimTypeDto"/> representation of the <see cref="ClaimType"/> to be created.</param>
        /// <response code="201">Created. The new <see cref="ClaimType"/>.</response>
        /// <response code="400">Error creating the <see cref="ClaimType"/>. Bad request.</response>
        /// <response code="500">There has been an unexpected error.</response>
        [HttpPost]
        [ProducesResponseType(typeof(ClaimTypeDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [Produces("application/json")]
        public Task<IActionResult> Create([FromBody] CreateClaimTypeDto claimTypeDto)
        {
            // Every action runs inside ExecuteIdentityStoreAction, which calls the second delegate
            // to log and audit when the store reports a bad request.
            return ExecuteIdentityStoreAction(
                () => InternalCreate(claimTypeDto),
                () =>
                {
                    logger.LogError(
                        4005,
                        "Creating ClaimType failed, bad request");
                    // Called by the base class on a bad-request failure; it reads
                    // claimTypeDto.Name directly, so it relies on the DTO being non-null when the
                    // failure happens after binding.
                    audit.RecordFailure(
                        "ActionCreateClaimType",
                        AuditableResourceType.ClaimType,
                        string.Empty,
                        claimTypeDto.Name);
                });
        }

        /// <summary>
        /// Deletes an existing <see cref="ClaimType"/>.
        /// </summary>
        /// <param name="id">The id of the <see cref="ClaimType"/> to be deleted.</param>
        /// <response code="204">The <see cref="ClaimType"/> was deleted.</response>
        /// <response code="400">Validation Error.</response>
        /// <response code="500">There has been an unexpected error.</response>
        [HttpDelete("{id}")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [Produces("application/json")]
        public Task<IActionResult> Delete([FromRoute] string id)
        {
            return ExecuteIdentityStoreAction(
                () => InternalDelete(id),
                () =>
                {
                    logger.LogError(
                        40010,
                        "Deleting ClaimType failed, bad request");
                    audit.RecordFailure(
                        "ActionDeleteClaimType",
                        AuditableResourceType.ClaimType,
                        id,
                        string.Empty);
                });
        }

        /// <summary>
        /// Gets all <see cref="ClaimType"/>s.
        /// </summary>
        /// <param name="name">Filter by claim-type name.
        /// Will return one or no results.</param>
        /// <param name="sort">Order by multiple clauses (eg. 'name', 'displayName desc').
        /// Choices are: 'name', 'displayName', 'description' where desc indicates a descending order.</param>
        /// <response code="200">The full representation of the <see cref="ClaimType"/>s.</response>
        /// <response code="500">There has been an unexpected error.</response>
        [HttpGet]
        [ProducesResponseType(typeof(List<ClaimTypeDto>), StatusCodes.Status200OK)]
        [Produces("application/json")]
        public Task<IActionResult> Get([FromQuery] string? name = null, [FromQuery] string? sort = null)
        {
            return ExecuteIdentityStoreAction(
                () => InternalGet(name, sort),
                () =>
                {
                    logger.LogError(
                        1001,
                        "Get failed, bad request");
                    audit.RecordFailure(
                        "ActionGetClaimType",
                        AuditableResourceType.ClaimType,
                        string.Empty,
                        name);
                });
        }

        /// <summary>
        /// Gets all <see cref="ClaimType"/>s but without the allowed values.
        /// </summary>
        /// <param name="name">Filter by claim-type name. Will return one or no results.</param>
        /// <param name="sort">Order by multiple clauses (eg. 'name', 'displayName').</param>
        /// <response code="200">The lightweight representation of the <see cref="ClaimType"/>, with a null 'allowedValues' vs. the full object version.</response>
        /// <response code="500">There has been an unexpected error.</response>
        [HttpGet("claimtypeslightweight")]
        [ProducesResponseType(typeof(List<ClaimTypeLightweightDto>), StatusCodes.Status200OK)]
        [Produces("application/json")]
        public Task<IActionResult> GetLightweight([FromQuery] string? name = null, [FromQuery] string? sort = null)
        {
            return ExecuteIdentityStoreAction(
                () => InternalGetLightweight(name, sort),
                () =>
                {
                    logger.LogError(
                        1001,
                        "Get failed, bad request");
                    audit.RecordFailure(
                        "ActionGetClaimType",
                        AuditableResourceType.ClaimType,
                        string.Empty,
                        name);
                });
        }

        /// <summary>
        /// Gets a collection of <see cref="ClaimTypeAllowedValues"/> (containing a list of strings) owned by the selected <see cref="ClaimType"/>.  
        /// This method can optionally accept parameter query to filter the collection through LIKE semantics.
        /// A threshold value can let the caller determine the maximum size of the result set.
        /// </summary>
        /// <param name="id">The id of the <see cref="ClaimType"/>.</param>
        /// <param name="query">The optional query to filter the collection of strings through LIKE semantics.</param>
        /// <param name="resultThreshold">The maximum threshold of strings to include in the result set.  If not specified or is less than 0, all results are included.</param>
        /// <response code="200">Ok. ClaimTypeAllowedValues representation of the ClaimType.</response>
        /// <response code="400">Bad query.</response>
        /// <response code="500">There has been an unexpected error.</response>
        [HttpGet("allowedvalues/{id}")]
        [ProducesResponseType(typeof(List<ClaimTypeAllowedValues>), StatusCodes.Status200OK)]
        [Produces("application/json")]
        public Task<IActionResult> GetClaimTypeAllowedValues([FromRoute] string id, [FromQuery] string? query = null, [FromQuery] int? resultThreshold = null)
        {
            return ExecuteIdentityStoreAction(
                () => InternalGetClaimTypeAllowedValues(id, query, resultThreshold),
                () =>
                {
                    logger.LogError(
                        1001,
                        "Get failed, bad request");
                    // Passes null as the resource name, whereas the other failure callbacks pass
                    // an empty string.
                    audit.RecordFailure(
                        "ActionGetClaimTypeAllowedValues",
                        AuditableResourceType.ClaimType,
                        id,
                        null);
                });
        }

        /// <summary>
        /// Gets a specific <see cref="ClaimType"/>.
        /// </summary>
        /// <param name="id">The id of the <see cref="ClaimType"/> to be fetched.</param>
        /// <response code="200">Ok. The requested <see cref="ClaimType"/>.</response>
        /// <response code="400">Validation Error.</response>
        /// <response code="404">The requested <see cref="ClaimType"/> is not not found.</response>
        /// <response code="500">There has been an unexpected error.</response>
        /// <returns>The <see cref="ClaimType"/> with the given <paramref name="id"/>, otherwise returns not found.</returns>
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(ClaimTypeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [Produces("application/json")]
        public Task<IActionResult> GetById([FromRoute] string id)
        {
            return ExecuteIdentityStoreAction(
                () => InternalGetById(id),
                () =>
                {
                    logger.LogError(
                        1002,
                        "Get failed, bad request");
                    audit.RecordFailure(
                        "ActionGetClaimType",
                        AuditableResourceType.ClaimType,
                        id,
                        string.Empty);
                });
        }

        /// <summary>
        /// Updates an existing <see cref="ClaimType"/>.
        /// </summary>
        /// <param name="id">The id of the <see cref="ClaimType"/> to update.</param>
        /// <param name="claimType">The representation of an existing <see cref="ClaimType"/> which values are to be updated.</param>
        /// <response code="200">Ok. The updated <see cref="ClaimType"/>.</response>
        /// <response code="400">Error updating <see cref="ClaimType"/>. Bad request.</response>
        /// <response code="404">The supplied <see cref="ClaimType"/> is not not found.</response>
        /// <response code="500">There has been an unexpected error.</response>
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(ClaimTypeDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [Produces("application/json")]
        public Task<IActionResult> Update([FromRoute] string id, [FromBody] ClaimTypeDto claimType)
        {
            return ExecuteIdentityStoreAction(
                () => InternalUpdate(id, claimType),
                () =>
                {
                    // Runs in the failure callback, where the body may be partly bound; a blank
                    // name is audited as empty.
                    var claimName = string.IsNullOrWhiteSpace(claimType.Name) ? string.Empty : claimType.Name;
                    logger.LogError(
                        1004,
                        "Updating ClaimType failed, bad request");
                    audit.RecordFailure(
                        "ActionUpdateClaimType",
                        AuditableResourceType.ClaimType,
                        id,
                        claimName);
                });
        }

        /// <summary>
        /// The null check comes first because an invalid or missing JSON body binds to null, and
        /// ToService could not run on it.
        /// </summary>
        private async Task<IActionResult> InternalCreate(CreateClaimTypeDto claimTypeDto)
        {
            if (claimTypeDto is null)
            {
                audit.RecordFailure(
                    "ActionCreateClaimType",
                    AuditableResourceType.ClaimType,
                    string.Empty,
                    string.Empty);

                return BadRequest("claimTypeDto is required.");
            }

            // Mapping happens before authorization because CanCreate judges the service entity,
            // not the DTO.
            var claimType = claimTypeDto.ToService();

            // Bail early if not authorized.
            var authorized = await authorizationHandler.CanCreate(claimType);
            if (!authorized.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure(
                    "ActionCreateClaimType",
                    AuditableResourceType.ClaimType,
                    claimType.Id,
                    claimType.Name);

                return Unauthorized(authorized.FailureAdvice);
            }

            // Perform the action
            var result = await service.Create(claimType);

            audit.RecordSuccess(
                "ActionCreateClaimType",
                AuditableResourceType.ClaimType,
                result.Id,
                result.Name,
                new FormattedString(
                    "SuccessCreateClaimType",
                    audit.GetResourceActor().DisplayName,
                    result.Name,
                    auditDescription.BuildCreateDescription(claimTypeDto)));

            // The Location header points at GetById with the store-assigned id from the result,
            // not from the request.
            return CreatedAtAction(nameof(GetById), new { id = result.Id }, result.ToDto());
        }

        private async Task<IActionResult> InternalDelete(string id)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(id))
                {
                    audit.RecordFailure(
                        "ActionDeleteClaimType",
                        AuditableResourceType.ClaimType,
                        string.Empty,
                        string.Empty);

                    return BadRequest("id is required.");
                }

                var claimType = await service.GetById(id);

                // Need to bail early if not authorized.
                var authorizedToView = await authorizationHandler.CanView(claimType ?? new ClaimType());
                if (!authorizedToView.IsAuthorized)
                {
                    audit.RecordUnauthorizedFailure(
                        "ActionDeleteClaimType",
                        AuditableResourceType.ClaimType,
                        id,
                        claimType?.Name ?? string.Empty);

                    return Unauthorized(authorizedToView.FailureAdvice);
                }

                if (claimType == null)
                {
                    audit.RecordFailure(
                        "ActionDeleteClaimType",
                        AuditableResourceType.ClaimType,
                        id,
                        string.Empty);

                    return NotFound();
                }

                // Need to bail early if not authorized. Authorise against the value we are about to trample.
                var authorizedToDelete = await authorizationHandler.CanDelete(claimType);
                if (!authorizedToDelete.IsAuthorized)
                {
                    audit.RecordUnauthorizedFailure(
                        "ActionDeleteClaimType",
                        AuditableResourceType.ClaimType,
                        claimType!.Id!,
                        claimType!.Name);

                    return Unauthorized(authorizedToDelete.FailureAdvice);
                }

                // Perform the action
                await service.Delete(claimType!);

                audit.RecordSuccess(
                    "ActionDeleteClaimType",
                    AuditableResourceType.ClaimType,
                    claimType!.Id,
                    claimType!.Name,
                    new FormattedString(
                        "SuccessDeleteClaimType",
                        audit.GetResourceActor().DisplayName,
                        claimType!.Name));

                return NoContent();
            }
            catch (ClaimTypeNotFoundException)
            {
                audit.RecordFailure(
                    "ActionDeleteClaimType",
                    AuditableResourceType.ClaimType,
                    string.Empty,
                    string.Empty);

                // Rethrow with throw; to keep the original stack trace for the base handler.
                throw;
            }
        }

        private async Task<IActionResult> InternalGet(
            string? name = null,
            string? sort = null)
        {
            return await GetClaims(
                false,
                name,
                sort);
        }

        private async Task<IActionResult> InternalGetLightweight(
            string? name = null,
            string? sort = null)
        {
            return await GetClaims(
                true,
                name,
                sort);
        }

        private async Task<IActionResult> GetClaims(
            bool lightweight,
            string? name = null,
            string? sort = null)
        {
            var orderBy = new List<ClaimTypeOrderBy>();

            if (!string.IsNullOrWhiteSpace(sort))
            {
                // Sorting criteria eg. name asc, dept desc
                orderBy.AddRange(sort.Split(',').Select(x => OrderingMapper.ToClaimTypeOrder(x)).ToList());
            }

            // A null name means no filter; a name filter returns one or no results.
            var claimTypes = await service.Get(name, orderBy);

            // Need to bail early if not authorized. This is a batch operation so we will audit using a wildcard
            var authorized = await authorizationHandler.CanView(claimTypes.FirstOrDefault() ?? new ClaimType());
            if (!authorized.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure(
                    "ActionGetClaimType",
                    AuditableResourceType.ClaimType,
                    AuditResourceIdentifier.All,
                    AuditResourceIdentifier.All);

                return Unauthorized(authorized.FailureAdvice);
            }

            // Batch reads audit with the All identifier because no single resource is involved;
            // the message names the filter only when name was supplied, even if it is empty.
            audit.RecordSuccess(
                "ActionGetClaimType",
                AuditableResourceType.ClaimType,
                AuditResourceIdentifier.All,
                AuditResourceIdentifier.All,
                name is not null
                ? new FormattedString("SuccessGetClaimTypeByName", audit.GetResourceActor().DisplayName, name)
                : new FormattedString("SuccessGetClaimType", audit.GetResourceActor().DisplayName));

            // The lightweight form leaves allowedValues null, which keeps large value lists out of
            // list responses.
            return lightweight
                ? Ok(claimTypes.Select(claimType => claimType.ToLightweightDto()).ToList())
                : Ok(claimTypes.Select(claimType => claimType.ToDto()).ToList());
        }

        private async Task<IActionResult> InternalGetClaimTypeAllowedValues(
            string claimTypeId,
            string? query,
            int? threshold)
        {
            if (string.IsNullOrWhiteSpace(claimTypeId))
            {
                audit.RecordFailure(
                    "ActionGetClaimTypeAllowedValues",
                    AuditableResourceType.ClaimType,
                    string.Empty,
                    string.Empty);

                return BadRequest("claimTypeId is required.");
            }

            var claimType = await service.GetById(claimTypeId);

            // Need to bail early if not authorized.
            var authorized = await authorizationHandler.CanView(claimType ?? new ClaimType());
            if (!authorized.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure(
                    "ActionGetClaimTypeAllowedValues",
                    AuditableResourceType.ClaimType,
                    claimTypeId!,
                    claimType?.Id ?? string.Empty);

                return Unauthorized(authorized.FailureAdvice);
            }

            if (claimType == null)
            {
                audit.RecordFailure(
                    "ActionGetClaimTypeAllowedValues",
                    AuditableResourceType.ClaimType,
                    string.Empty,
                    string.Empty);

                return NotFound();
            }

            // Perform the action
            var allowedValues = service.GetAllowedValues(claimType, query, threshold);

            audit.RecordSuccess(
                "ActionGetClaimTypeAllowedValues",
                AuditableResourceType.ClaimType,
                claimType.Id,
                claimType.Name,
                new FormattedString(
                    "SuccessGetAllowedValuesByIdClaimType",
                    audit.GetResourceActor().DisplayName,
                    claimType.Name));

            return Ok(allowedValues);
        }

        private async Task<IActionResult> InternalGetById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                audit.RecordFailure(
                    "ActionGetByIdClaimType",
                    AuditableResourceType.ClaimType,
                    string.Empty,
                    string.Empty);

                return BadRequest("id is required.");
            }

            var claimType = await service.GetById(id);

            // Need to bail early if not authorized.
            var authorized = await authorizationHandler.CanView(claimType ?? new ClaimType());
            if (!authorized.IsAuthorized)
            {
                audit.RecordUnauthorizedFailure(
                    "ActionGetByIdClaimType",
                    AuditableResourceType.ClaimType,
                    id,
                    claimType?.Id ?? string.Empty);

                return Unauthorized(authorized.FailureAdvice);
            }

            if (claimType == null)
            {
                audit.RecordFailure(
                    "ActionGetByIdClaimType",
                    AuditableResourceType.ClaimType,
                    string.Empty,
                    string.Empty);

                return NotFound();
            }

            audit.RecordSuccess(
                "ActionGetByIdClaimType",
                AuditableResourceType.ClaimType,
                claimType.Id,
                claimType.Name,
                new FormattedString(
                    "SuccessGetByIdClaimType",
                    audit.GetResourceActor().DisplayName,
                    claimType.Name));

            return Ok(claimType.ToDto());
        }

        private async Task<IActionResult> InternalUpdate(string id, ClaimTypeDto claimType)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                audit.RecordFailure(
                    "ActionUpdateClaimType",
                    AuditableResourceType.ClaimType,
                    string.Empty,
                    string.Empty);

                return BadRequest($"{nameof(id)} cannot be null");
            }

            if (claimType is null)
            {
                audit.RecordFailure(
                    "ActionUpdateClaimType",
                    AuditableResourceType.ClaimType,
                    string.Empty,
                    string.Empty);

                return BadRequest("claimType is required.");
            }

            // Ordinal comparison: the route id and body id must match exactly, including case, or
            // the update could be authorized against one record and written to another.
            if (!string.Equals(claimType.Id, id, StringComparison.Ordinal))
            {
                audit.RecordFailure(
                    "ActionUpdateClaimType",
                    AuditableResourceType.ClaimType,
                    id,
                    string.Empty);

                return BadRequest($"{nameof(id)} does not match the claimType id.");
            }

            var foundClaimType = await service.GetById(id);

            // Need to bail early if not authorized.
            var authorized = await authorizationHandler.CanUpdate(foundClaimType ?? new ClaimType());
            if (!authorized.IsAuthorized)
            {
                // The body's id matches the route id here, checked above, so auditing it names the
                // requested resource.
                audit.RecordUnauthorizedFailure(
                    "ActionUpdateClaimType",
                    AuditableResourceType.ClaimType,
                    claimType.Id!,
                    claimType.Name!);

                return Unauthorized(authorized.FailureAdvice);
            }

            // Check ClaimType exists
            if (foundClaimType is null)
            {
                audit.RecordFailure(
                    "ActionUpdateClaimType",
                    AuditableResourceType.ClaimType,
                    string.Empty,
                    string.Empty);

                return NotFound();
            }

            // Perform the action
            var result = await service.Update(claimType.ToService());

            audit.RecordSuccess(
                "ActionUpdateClaimType",
                AuditableResourceType.ClaimType,
                claimType.Id!,
                claimType.Name!,
                new FormattedString(
                    "SuccessUpdateClaimType",
                    audit.GetResourceActor().DisplayName,
                    claimType.Name!,
                    auditDescription.BuildUpdateDifferencesDescription(foundClaimType.ToDto(), claimType)));

            // result is treated as non-null once GetById has found the record.
            return Ok(result!.ToDto());
        }
    }
}
