/*
 * Asynchronously maps a DbDataReader result set into a sequence of T.
 */
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    public interface IStoredProcedureMappingStrategy<T>
    {
        Task<IEnumerable<T>> MapFromResultSet(System.Data.Common.DbDataReader reader);
    }
}
