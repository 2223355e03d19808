/*
 * Contract returning the startup assembly name, an assembly name for a context type, and an
 * Assembly.
 */
using System.Reflection;

namespace GalviZa.Manager.BusinessLogic.Interfaces
{
    public interface IAssemblyNameProvider
    {
        string GetStartupAssemblyName();
        string GetAssemblyNameByContext<TContext>();
        Assembly GetAssembly();
    }
}
