/*
 * Contract for combining any number of per-client compliance results into one
 * ClientComplianceReport.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Compliance.Models;

namespace GalviZa.Manager.BusinessLogic.Compliance.Services
{
    public interface IClientComplianceReportBuilder
    {
        ClientComplianceReport Build(IEnumerable<ClientComplianceResult> results);
    }
}
