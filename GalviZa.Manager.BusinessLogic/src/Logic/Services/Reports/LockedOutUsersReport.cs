/*
 * Lists users whose lockout is enabled and whose lockout end lies after the current UTC time, one
 * page at a time. Each row holds id, user name, full name and email, and the report is registered
 * as "alllockedout".
 */
using GalviZa.Manager.BusinessLogic.Dtos.Reports;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Reports
{
    public class LockedOutUsersReport(IIdentityUnitOfWorkFactory uowFactory, TimeProvider timeProvider) : UserReport("alllockedout", "Report: All Locked Out Users")
    {
        public override async Task<PagedResult<UserReportRow>> Execute(int page, int pageSize)
        {
            using var uow = uowFactory.Create();

            var pagination = new Pagination(page, pageSize);

            var usersQuery = uow.UserManager.Users
                .Include(u => u.Claims)
                .Where(x => x.LockoutEnabled && x.LockoutEnd > timeProvider.GetUtcNow());         

            var resultsWrapper = new PagedResult<UserReportRow>(pagination);

            // The total is counted on the filtered query before paging, so it covers every
            // locked-out user, not just the current page.
            resultsWrapper.TotalCount = await usersQuery.CountAsync();

            usersQuery = pagination.ApplyPagination(usersQuery);

            // Rows are projected in memory after ToListAsync. A null first or last name becomes an
            // empty string beside the space, so a null first name gives " Smith".
            resultsWrapper.Results = (await usersQuery
                .ToListAsync())
                .Select(x => new UserReportRow(
                    x.Id,
                    x.UserName,
                    x.FirstName + " " + x.LastName,
                    x.Email));

            return resultsWrapper;
        }
    }
}
