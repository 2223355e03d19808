using System;
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Shared.Models
{
    /// <summary>
    /// Represents a paged result
    /// </summary>
    /// <typeparam name="T">Type of the results</typeparam>
    public class PagedResult<T>
    {
        /// <summary>
        /// Local field for storing page count
        /// </summary>
        private int? pageCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="PagedResult{T}"/> class.
        /// </summary>
        public PagedResult()
        {
        }

        /// <summary>
        /// constructor with pagination
        /// </summary>
        /// <param name="pagination"></param>
        public PagedResult(Pagination pagination)
        {
            PageSize = pagination.PageSize;
            // Page 0 is shown as page 1, matching how Pagination skips no rows for page 0.
            CurrentPage = pagination.Page == 0 ? 1 : pagination.Page;
        }

        /// <summary>
        /// Result set
        /// </summary>
        public IEnumerable<T> Results { get; set; }
        /// <summary>
        /// The current page number
        /// </summary>
        public int CurrentPage { get; set; }

        /// <summary>
        /// The total number of pages, can be calculated from TotalCount and PageSize
        /// </summary>
        public int? PageCount
        {
            get
            {
                // An explicitly set value wins over the computed one, even if it disagrees with
                // TotalCount.
                if (this.pageCount.HasValue)
                {
                    return this.pageCount;
                }
                else
                {
                    // Rounds up, e.g. 51 items at size 25 give 3 pages. Zero items give 1 page
                    // rather than 0.
                    var ret = (int)Math.Ceiling((double)TotalCount / PageSize);
                    return ret <= 0 ? 1 : ret;
                }
            }
            set => this.pageCount = value;
        }

        /// <summary>
        /// Number of items to retrieve per request's page
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// Total number of records in Data Store, used for pagination calculate
        /// </summary>
        public long TotalCount { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether results sorted or not
        /// </summary>
        public bool IsSorted { get; set; }
    }
}
