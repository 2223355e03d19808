/*
 * Merges the source user according to the merge DTO and returns a result.
 */
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.MergeUser;
public interface IMergeUserService
{
    Task<MergeUserResult> MergeUser(string sourceId, MergeUserDto mergeUserDto);
}
