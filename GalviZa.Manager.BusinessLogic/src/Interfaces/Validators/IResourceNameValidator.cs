/*
 * Checks asynchronously whether a resource name is acceptable and answers true or false.
 */
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Interfaces.Validators
{
    public interface IResourceNameValidator
    {
        Task<bool> IsValidResourceName(string name);
    }
}
