/*
 * String constants that name user state filters: a single state (Active, Blocked or Deleted) or a
 * pair of states.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Identity;
public static class StoredProcedureConstants
{
    public const string None = "";
    public const string ActiveOrBlocked = "ActiveOrBlocked";
    public const string ActiveOrDeleted = "ActiveOrDeleted";
    public const string BlockedOrDeleted = "BlockedOrDeleted";
    public const string Active = "Active";
    public const string Blocked = "Blocked";
    public const string Deleted = "Deleted";
}
