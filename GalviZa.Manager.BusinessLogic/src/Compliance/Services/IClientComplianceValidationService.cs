/*
 * Contract for asynchronously validating all clients into a single compliance report.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services
{
    public interface IClientComplianceValidationService
    {
        Task<ClientComplianceReport> ValidateAllAsync();
    }
}
