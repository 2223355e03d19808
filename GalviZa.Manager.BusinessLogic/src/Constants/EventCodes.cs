/*
 * Defines numeric event ids as compile-time constants, in a 1000 series for successful item
 * operations and a 4000 series for validation failures. Because they are const, their values are
 * copied into calling assemblies at build time. Changing one takes effect there only after those
 * assemblies are rebuilt.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public class EventCodes
{
    #region Success

    public const int GenerateItems = 1000;
    public const int ListItems = 1001;
    public const int GetItem = 1002;
    public const int InsertItem = 1003;
    public const int UpdateItem = 1004;
    public const int DeleteItem = 1005;

    #endregion

    #region Validation

    /// <summary>
    /// Nothing here checks that the values are unique, so search the whole list before adding a
    /// code.
    /// </summary>
    public const int GetItemNotFound = 4000;
    public const int GetItemSubjectIsNull = 4001;
    public const int GetItemUserIsNull = 4002;
    public const int UpdateItemNotFound = 4003;
    public const int InsertItemIsNull = 4004;
    public const int InsertItemBadRequest = 4005;
    public const int DeleteItemUserIsNull = 4006;
    public const int DeleteItemRolesAreNull = 4007;
    public const int DeleteItemSubjectIsNull = 4008;
    public const int DeleteItemClaimIsNUll = 4009;
    public const int DeleteItemBadRequest = 40010;
    public const int UpdateItemUserIsNull = 4011;
    public const int UpdateItemSubjectIsNull = 4012;
    public const int UpdateItemBadRequest = 4013;
    public const int InsertItemRolesAreNull = 4014;
    public const int InsertItemUserIsNull = 4015;
    public const int InsertItemClaimIsNull = 4016;
    public const int UpdateItemOldClaimTypeIsNull = 4017;
    public const int UpdateItemOldClaimValueIsNull = 4018;
    public const int UpdateItemNewClaimTypeIsNull = 4019;
    public const int UpdateItemNewClaimValueIsNull = 4020;
    public const int GenerateItemBadRequest = 4021;
    public const int GetItemRoleIsNull = 4022;
    public const int GetItemBadRequest = 4023;

    #endregion
}
