/*
 * Sort keys for server-side session listings, with an ascending and a descending key for each of
 * five fields.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public class ServerSideSessionSortingConstants
{
    public const string ByUser = "user";
    /// <summary>
    /// A leading minus marks descending order, so this builds "-user" from ByUser as a compile-time
    /// constant.
    /// </summary>
    public const string ByUserDescending = $"-{ByUser}";

    public const string ByScheme = "scheme";
    public const string BySchemeDescending = $"-{ByScheme}";

    public const string ByCreated = "created";
    public const string ByCreatedDescending = $"-{ByCreated}";

    public const string ByExpires = "expires";
    public const string ByExpiresDescending = $"-{ByExpires}";

    public const string ByRenewed = "renewed";
    public const string ByRenewedDescending = $"-{ByRenewed}";
}
