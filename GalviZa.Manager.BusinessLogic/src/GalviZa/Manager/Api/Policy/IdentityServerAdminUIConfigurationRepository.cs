/*
 * Stores admin UI configuration entries through an extended IdentityServer configuration
 * DbContext. The base repository works on the context's ConfigurationEntries set. The SaveChanges
 * override commits that same context and turns any exception into a failed IdentityResult instead
 * of letting it propagate.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;

using GalviZa.Manager.BusinessLogic.Logic.IdentityServer;
using GalviZa.Common.Logic.Repository;

namespace GalviZa.Manager.Api.Policy
{
    public class IdentityServerAdminUIConfigurationRepository : AdminUIConfigurationRepositoryBase
    {
        private readonly IdentityServerExtendedConfigurationDbContext context;

        public IdentityServerAdminUIConfigurationRepository(
            IdentityServerExtendedConfigurationDbContext context) : base(context.ConfigurationEntries) 
        {
            this.context = context;
        }

        protected override async Task<IdentityResult> SaveChanges() 
        {
            try
            {
                await this.context.SaveChangesAsync();
                return IdentityResult.Success;
            }
            catch (Exception ex)
            {                
                // The exception message becomes the error description, so callers read the failure
                // from the result; the code is a fixed string built from a numeric constant.
                return IdentityResult.Failed(new IdentityError
                {                    
                    Code = 1004.ToString(),
                    Description = ex.Message
                });
            }
        }
    }
}
