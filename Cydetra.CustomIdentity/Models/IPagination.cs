namespace Cydetra.CustomIdentity.Models;

/// <summary>
/// The page of a list that is asked for.
/// </summary>
public interface IPagination
{
    int Page { get; set; }

    int PageSize { get; set; }
}
