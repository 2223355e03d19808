/*
 * Holds the injected user reports and lists them as identifier and display-name views. It runs the
 * report whose identifier matches the requested id.
 */
using GalviZa.Manager.BusinessLogic.Dtos.Reports;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Reports
{
    public class ReportsService : IReportsService
    {
        private IEnumerable<IUserReport> reports;

        public ReportsService(IEnumerable<IUserReport> reports)
        {
            this.reports = reports;
        }

        public IEnumerable<ReportView> GetAvailableReports()
        {
            return reports.Select(x => new ReportView(x.Identifier, x.DisplayName));
        }

        public async Task<ReportResult> RunReport(string reportId, int page, int pageSize)
        {
            // Matching is exact and case-sensitive. With duplicate identifiers the first report
            // wins, and an unknown id returns a failed result instead of throwing.
            var report = reports.FirstOrDefault(x => x.Identifier == reportId);

            if (report == null)
            {
                return ReportResult.Failed("Invalid Report");
            }

            return ReportResult.Success(await report.Execute(page, pageSize));
        }
    }
}
