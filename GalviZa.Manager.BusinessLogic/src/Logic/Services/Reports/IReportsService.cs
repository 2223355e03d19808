/*
 * Lists the available reports and runs one by id, using a page number and a page size.
 */
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Reports
{
    public interface IReportsService
    {
        IEnumerable<Dtos.Reports.ReportView> GetAvailableReports();
        Task<ReportResult> RunReport(string reportId, int page, int pageSize);
    }
}
