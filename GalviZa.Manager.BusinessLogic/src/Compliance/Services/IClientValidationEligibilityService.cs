/*
 * Contract for deciding asynchronously whether a client can be validated, from its hidden and
 * reserved flags.
 */
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services
{
    public interface IClientValidationEligibilityService
    {
        Task<ClientValidationEligibility> CheckEligibilityAsync(bool isHidden, bool isReserved);
    }
}
