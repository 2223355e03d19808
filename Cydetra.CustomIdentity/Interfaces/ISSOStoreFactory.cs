namespace Cydetra.CustomIdentity.Interfaces;

/// <summary>
/// Creates the user, role and claim-type stores.
/// </summary>
public interface ISSOStoreFactory
{
    ISSOUserStore CreateUserStore();

    ISSORoleStore CreateRoleStore();

    ISSOClaimTypeStore CreateClaimTypeStore();
}
