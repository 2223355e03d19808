/*
 * Outcome of running a user report. Succeeded holds when Error is null or empty, and Users carries
 * the page of rows. Success sets only Users, and Failed sets only Error.
 */
using GalviZa.Manager.BusinessLogic.Dtos.Reports;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.EntityFrameworkCore;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Reports;

public class ReportResult
{
    public bool Succeeded => string.IsNullOrEmpty(Error);
    public string Error { get; init; }
    public PagedResult<UserReportRow> Users { get; init; }

    public static ReportResult Success(PagedResult<UserReportRow> users) => new ReportResult{Users = users};
    public static ReportResult Failed(string error) => new ReportResult{Error = error};
}
