using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.Api.Auditing;

/// <summary>
/// Audit contract for reads and updates of WsFed relying parties; failures carry only the client id
/// and action, since no result exists.
/// </summary>
public interface IAuditWsFedRelyingParty
{
    /// <summary>
    /// Record a successful retrieval of a WsFed relying party
    /// </summary>
    void RecordGetRelyingPartySuccess(GetRelyingPartyResult result);

    /// <summary>
    /// Record a successful update of a WsFed relying party
    /// </summary>
    void RecordUpdateRelyingPartySuccess(UpdateRelyingPartyResult result);

    /// <summary>
    /// Record a failure to retrieve/update a WsFed relying party
    /// </summary>
    void RecordFailure(string clientId, string action);

    /// <summary>
    /// Record a failure to retrieve/update a WsFed relying party due to the caller not having permission
    /// </summary>
    void RecordUnauthorisedFailure(string clientId, string action);
}
