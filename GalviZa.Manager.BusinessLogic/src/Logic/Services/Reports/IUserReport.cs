/*
 * One user report: an identifier, a display name, and a paged run that returns user report rows.
 */
using GalviZa.Manager.BusinessLogic.Shared.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Reports
{
    public interface IUserReport
    {
        string Identifier { get; }
        string DisplayName { get; }
        Task<PagedResult<Dtos.Reports.UserReportRow>> Execute(int page, int pageSize);
    }
}
