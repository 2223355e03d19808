using System.Collections.Generic;
using System.Threading.Tasks;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Services
{
    /// <summary>
    /// Calls the registration webhooks once users have been created.
    /// </summary>
    public interface IUserRegistrationService
    {
        Task RegistrationConfirmation(ISSOUser user);
        Task RegistrationConfirmation(List<User> users);
    }
}
