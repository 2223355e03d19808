using System;
using System.Collections.Generic;
using System.Linq;

using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Shared.Models
{
    /// <summary>
    /// Pagination is used with paging features, to aid user with manageability of a large number results.
    /// </summary>
    public class Pagination : IPagination
    {
        /// <summary>
        /// Defaults to page 1 with 25 rows; the parameterless constructor keeps these values.
        /// </summary>
        private int page = 1;

        /// <summary>
        /// Get or sets the The number of items to retrieve per request's page, used for pagination calculate.
        /// </summary>
        public int PageSize { get; set; } = 25;

        /// <summary>
        /// Initializes a new instance of the <see cref="Pagination"/> class.
        /// </summary>
        public Pagination()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pagination"/> class.
        /// </summary>
        /// <param name="page">Request's page</param>
        /// <param name="pageSize">Request's page size</param>
        public Pagination(int page = 1, int pageSize = 25)
        {
            Page = page;
            PageSize = pageSize;
        }

        /// <summary>
        /// Gets or sets the request's page
        /// </summary>
        public int Page
        {
            get
            {
                return page;
            }
            set
            {
                // Zero is allowed and behaves like page 1; only negative values are rejected.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Page cannot be less than 0");
                }
                else
                {
                    page = value;
                }
            }
        }

        /// <summary>
        /// Lines to skip gets the amount of lines to skip while viewing lists of items
        /// </summary>
        /// <returns>A count of the amount of lines that needs to be skipped while displaying list of items</returns>
        public int LinesToSkip()
        {
            // Page 3 at size 25 skips 50 rows. Pages 0 and 1 both skip 0.
            return ((Page == 0 ? 0 : Page - 1) * PageSize);
        }

        /// <summary>
        /// Applies Pagination to a list
        /// </summary>
        /// <typeparam name="T">Enteties of type T</typeparam>
        /// <param name="list">List of entities to which pagination needs to applied.</param>
        /// <returns>IQueryable</returns>
        public IQueryable<T> ApplyPagination<T>(IQueryable<T> list)
        {
            // On an IQueryable the skip and take become part of the query, so only one page is
            // fetched.
            return list.Skip(LinesToSkip()).Take(PageSize);
        }

        /// <summary>
        /// Applies Pagination to a list
        /// </summary>
        /// <typeparam name="T">Enteties of type T</typeparam>
        /// <param name="list">List of entities to which pagination needs to applied.</param>
        /// <returns>IEnumerable</returns>
        public IEnumerable<T> ApplyPagination<T>(IEnumerable<T> list)
        {
            // Chosen by static type, so a List is paged in memory even if it came from a database
            // query.
            return list.Skip(LinesToSkip()).Take(PageSize);
        }
    }
}
