/*
 * Records audit entries for WsFed relying party operations. Successful gets and updates carry
 * their result objects, while failures, general or unauthorised, carry only the client id and the
 * action name.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.UI.Services.Auditing;

public interface IAuditWsFedRelyingParty
{
    void RecordGetRelyingPartySuccess(GetRelyingPartyResult result);
    void RecordUpdateRelyingPartySuccess(UpdateRelyingPartyResult result);
    void RecordFailure(string clientId, string action);
    void RecordUnauthorisedFailure(string clientId, string action);
}
