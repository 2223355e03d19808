using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.Models;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
    /// <summary>
    /// The console's claim types, and the checks of users' claims against them.
    /// </summary>
    public interface IClaimTypeService
    {
        Task<ClaimType> Create(ClaimType claimType);
        Task Delete(ClaimType claimType);
        Task<ClaimType> GetById(string id);
        /// <summary>
        /// The only synchronous member; query and threshold are both optional.
        /// </summary>
        ClaimTypeAllowedValues GetAllowedValues(ClaimType claimType, string query = null, int? threshold = default(int?));
        Task<IList<ClaimType>> Get(string name = null, IList<ClaimTypeOrderBy> ordering = null);
        Task<ClaimType> Update(ClaimType claimType);
        /// <summary>
        /// Both validations return a plain Task, so any problem they find cannot come back as a
        /// value.
        /// </summary>
        Task ValidateClaims(IList<Claim> claims);
        Task ValidateRequiredClaims(ICollection<Claim> claimsUnderValuation);
    }
}
