/*
 * Base for user reports: a subclass passes its identifier and display name to the constructor and
 * implements Execute to return one page of rows.
 */
using GalviZa.Manager.BusinessLogic.Dtos.Reports;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Reports;

public abstract class UserReport: IUserReport
{
    protected UserReport(string identifier, string displayName)
    {
        Identifier = identifier;
        DisplayName = displayName;
    }
        
    public string Identifier { get; }
    public string DisplayName { get; }

    /// <summary>
    /// page and pageSize are handed to the subclass as given; UnconfirmedUsersReport builds a
    /// Pagination from them.
    /// </summary>
    public abstract Task<PagedResult<UserReportRow>> Execute(int page, int pageSize);
}
