using System;
using System.Collections.Generic;
using System.Linq;
using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

/// <summary>
/// Data structure for modelling data's page based show in a view, typically that comes from a table.
/// </summary>
public class Pagination : IPagination
{
  /// <summary>
  /// Pages are numbered from 1. A value of 0 is accepted and is treated like page 1 when rows are
  /// skipped.
  /// </summary>
  private int page = 1;

  /// <summary>
  /// Pagination() instantiates a new default pagination object.
  /// </summary>
  public Pagination() { }

  /// <summary>
  /// Construct a Pagination object with given page number and page size.
  /// </summary>
  /// <param name="page"></param>
  /// <param name="pageSize"></param>
  public Pagination(int page = 1, int pageSize = 25)
  {
    Page = page;
    PageSize = pageSize;
  }

  ///<inheritdoc/>
  public int Page
  {
    get => page;
    set
    {
      // Only negative values are rejected. PageSize has no check at all, so a zero or negative
      // size passes through to Take.
      if (value < 0)
      {
        // The text passed here is used as the parameter name, not as the exception message.
        throw new ArgumentOutOfRangeException("Page cannot be less than 0");
      }

      page = value;
    }
  }

  ///<inheritdoc/>
  public int PageSize { get; set; } = 25;

  ///<inheritdoc/>
  public int LinesToSkip() => (Page == 0 ? 0 : Page - 1) * PageSize;

  ///<inheritdoc/>
  public IQueryable<T> ApplyPagination<T>(IQueryable<T> list)
    => list.Skip(LinesToSkip()).Take(PageSize);

  ///<inheritdoc/>
  public IEnumerable<T> ApplyPagination<T>(IEnumerable<T> list)
    => list.Skip(LinesToSkip()).Take(PageSize);
}
