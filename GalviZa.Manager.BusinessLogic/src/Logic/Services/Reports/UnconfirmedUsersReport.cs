/*
 * A report listing users whose email is not confirmed, under the identifier "unconfirmedemail".
 * Execute opens a unit of work, filters UserManager.Users on EmailConfirmed, and counts every
 * match. It then applies the page and turns each user into a UserReportRow.
 */
using GalviZa.Manager.BusinessLogic.Dtos.Reports;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Reports;

public class UnconfirmedUsersReport: UserReport
{
    private IIdentityUnitOfWorkFactory uowFactory;

    public UnconfirmedUsersReport(IIdentityUnitOfWorkFactory uowFactory) : base("unconfirmedemail", "Report: All Users with Unconfirmed Email")
    {
        this.uowFactory = uowFactory;
    }
        
    public override async Task<PagedResult<UserReportRow>> Execute(int page, int pageSize)
    {
        var uow = uowFactory.Create();
        
        // only query IDP which for unconfirmed email (users in the user table do not have an email confirm flag)
        var pagination = new Pagination(page, pageSize);
        var queryableUsers = uow.UserManager.Users.Include(x => x.Claims).Where(x => x.EmailConfirmed == false);
        // Counted before paging, so TotalCount covers every unconfirmed user, not just the
        // returned page.
        var userCount = await queryableUsers.CountAsync();
        queryableUsers = pagination.ApplyPagination(queryableUsers);
            
        var result = new PagedResult<UserReportRow>(pagination);
        // Rows are built in memory after ToListAsync. The full name joins first and last name with
        // a space, so FirstName Ann with a null LastName gives "Ann ".
        result.Results = (await queryableUsers.ToListAsync()).Select(x => new UserReportRow(x.Id, x.UserName, x.FirstName + " " + x.LastName, x.Email));
        result.TotalCount = userCount;
            
        return result;
    }
}
