/*
 * Chooses which user query object to build for a search, based on the configured database
 * provider. Subclasses supply three tables that map a provider name to a constructor delegate.
 * Each create method looks up configuration.DbProvider in its table and calls the delegate with
 * the shared unit-of-work factory. If the provider has no entry, the method throws
 * ArgumentException. The constructor rejects a null factory, a null configuration or an empty
 * DbProvider.
 */
using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.BusinessLogic.Interfaces.Identity;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    /// <summary>
    /// Class to resolve the database specific user search queries for a single search
    /// </summary>
    public abstract class UserQueryFactoryBase : IUserQueryFactory
    {
        /// <summary>
        /// Passed to every query that is built, so all of them share this factory.
        /// </summary>
        private readonly IIdentityUnitOfWorkFactory unitOfWorkFactory;
        protected readonly IAdminUIConfiguration configuration;

        /// <summary>
        /// Read on every create call, so whatever the subclass returns at that moment is used.
        /// </summary>
        protected abstract Dictionary<string, Func<IIdentityUnitOfWorkFactory, IUserQuery>> UserQueries { get; }
        
        protected abstract Dictionary<string, Func<IIdentityUnitOfWorkFactory, IUserRoleQuery>> UserRoleQueries { get; }
         
        protected abstract Dictionary<string, Func<IIdentityUnitOfWorkFactory, IUserIsInRoleQuery>> UserIsInRoleQueries { get; }
         
        protected UserQueryFactoryBase(IIdentityUnitOfWorkFactory uowFactory, IAdminUIConfiguration configuration)
        {
            this.unitOfWorkFactory = uowFactory ?? throw new ArgumentNullException(nameof(uowFactory));
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // An empty provider name is also reported as ArgumentNullException, with the parameter
            // name "DbProvider".
            if (string.IsNullOrEmpty(configuration.DbProvider))
            {
                throw new ArgumentNullException(nameof(configuration.DbProvider));
            }

            this.configuration = configuration;
        }

        /// <summary>
        /// The provider lookup runs first, so an unknown provider throws even when the
        /// provider-specific query would not be used. emptyConditions takes priority over
        /// includeCollections. Only when both are false is the provider-specific query created.
        /// </summary>
        public IUserQuery GetUserCreate(bool emptyConditions, bool includeCollections)
        {
            if (!UserQueries.TryGetValue(configuration.DbProvider, out var createQuery))
            {
                throw new ArgumentException("Must provide a valid Database Provider", nameof(configuration.DbProvider));
            }

            if (emptyConditions)
            {
                return new AllUserQuery(unitOfWorkFactory);
            }

            if (includeCollections)
            {
                return new StandardQueryTermUserQuery(unitOfWorkFactory);
            }

            return createQuery(unitOfWorkFactory);        
        }
        
        public IUserRoleQuery GetByRoleCreate()
        {
            if (!UserRoleQueries.TryGetValue(configuration.DbProvider, out var createQuery))
            {
                throw new ArgumentException("Must provide a valid Database Provider", nameof(configuration.DbProvider));
            }
            
            return createQuery(unitOfWorkFactory);
        }

        public IUserIsInRoleQuery CreateGetUserIsInRole()
        {
            if (!UserIsInRoleQueries.TryGetValue(configuration.DbProvider, out var createQuery))
            {
                throw new ArgumentException("Must provide a valid Database Provider", nameof(configuration.DbProvider));
            }
            
            return createQuery(unitOfWorkFactory);
        }
        
        /// <summary>
        /// Skips the provider lookup entirely and always returns the same query type, whatever
        /// DbProvider is set to.
        /// </summary>
        public IUserQuery GetUserWithRolesAndClaimsCreate() 
        {
            return new AllUserWithRolesAndClaimsQuery(unitOfWorkFactory);
        }
    }
}
