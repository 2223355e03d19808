/*
 * Holds one page of user report rows, wrapped in a PagedResult.
 */
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Dtos.Reports;

public class ReportDto
{
    public PagedResult<UserReportRow> Users { get; set; }
}
