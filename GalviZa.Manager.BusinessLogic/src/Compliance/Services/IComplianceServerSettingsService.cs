/*
 * Contract for asynchronously reading and writing the server-wide default rule set reference.
 */
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services
{
    public interface IComplianceServerSettingsService
    {
        Task<RuleSetRef> GetServerDefault();

        Task SetServerDefault(RuleSetRef ruleSetRef);
    }
}
