/*
 * Creates user, role and claim-type stores that share the injected unit-of-work factory and lookup
 * normalizer; the user and role stores also receive the user query factory. Each call builds a new
 * store, and the methods are virtual, so a subclass can return different stores.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries;

namespace GalviZa.Manager.BusinessLogic;

public class SSOStoreFactory : ISSOStoreFactory
{
    private readonly IIdentityUnitOfWorkFactory identityUnitOfWorkFactory;
    private readonly IUserQueryFactory userQueryFactory;
    private readonly ILookupNormalizer normaliser;

    public SSOStoreFactory(IIdentityUnitOfWorkFactory identityUnitOfWorkFactory,
        IUserQueryFactory userQueryFactory,
        ILookupNormalizer normaliser)
    {
        // All three null checks run before any field is assigned, so a missing dependency makes
        // construction fail before any store can be created.
        ArgumentNullException.ThrowIfNull(identityUnitOfWorkFactory);
        ArgumentNullException.ThrowIfNull(userQueryFactory);
        ArgumentNullException.ThrowIfNull(normaliser);
        
        this.identityUnitOfWorkFactory = identityUnitOfWorkFactory;
        this.userQueryFactory = userQueryFactory;
        this.normaliser = normaliser;
    }
        
    [SuppressMessage("Major Code Smell", "S2583:Conditionally executed code should be reachable", Justification = "This suppression will be removed when the new compiler issues have been resolved (PR from NDepend)")]
    public virtual ISSOUserStore CreateUserStore()
    {
        // A new store on every call; stores share nothing except the injected dependencies.
        return new SSOUserStore(identityUnitOfWorkFactory, normaliser, userQueryFactory);
    }
        
    [SuppressMessage("Major Code Smell", "S2583:Conditionally executed code should be reachable", Justification = "This suppression will be removed when the new compiler issues have been resolved (PR from NDepend)")]
    public virtual ISSORoleStore CreateRoleStore()
    {
        return new SSORoleStore(identityUnitOfWorkFactory, normaliser, userQueryFactory);
    }
        
    [SuppressMessage("Major Code Smell", "S2583:Conditionally executed code should be reachable", Justification = "This suppression will be removed when the new compiler issues have been resolved (PR from NDepend)")]
    public virtual ISSOClaimTypeStore CreateClaimTypeStore()
    {
        // The claim-type store is the only one built without the user query factory.
        return new SSOClaimTypeStore(identityUnitOfWorkFactory, normaliser);
    }
}
