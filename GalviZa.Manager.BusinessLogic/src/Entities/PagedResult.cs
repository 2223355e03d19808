/*
 * Wraps one page of results with its paging data, and PageCount returns an explicitly set value or
 * else one computed from TotalCount and PageSize.
 */
using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Entities;

public class PagedResult<T>
{
    private int? pageCount;

    public PagedResult()
    {
    }

    public PagedResult(Pagination pagination)
    {
        PageSize = pagination.PageSize;
        // A page of 0 becomes 1, while any other value, negative included, is copied as is.
        CurrentPage = pagination.Page == 0 ? 1 : pagination.Page;
    }

    public IEnumerable<T> Results
    {
        get;
        set;
    }

    public int CurrentPage
    {
        get;
        set;
    }

    public int? PageCount
    {
        get
        {
            if (this.pageCount.HasValue)
            {
                return this.pageCount;
            }

            // Example: TotalCount 45 and PageSize 20 give ceiling(2.25) = 3, while TotalCount 0
            // gives 0, which the next line raises to 1.
            var calculatedPageCount = (int)Math.Ceiling((double)TotalCount / PageSize);
            return calculatedPageCount <= 0 ? 1 : calculatedPageCount;
        }
        set => this.pageCount = value;
    }

    public int PageSize
    {
        get;
        set;
    }

    public long TotalCount
    {
        get;
        set;
    }

    public bool IsSorted
    {
        get;
        set;
    }
}
