using System;
using System.Reflection;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class AdminUIVersionService : IAdminUIVersionService
{
    /// <summary>
    /// Returns the version of the assembly holding this class, which can be null when none is set.
    /// </summary>
    public Version GetCurrentVersion()
    {
        // use current verison numer as this is from the same assembly as the consuming code
        // will be from the entry assembly
        var executingAssembly = Assembly.GetExecutingAssembly();
        return executingAssembly.GetName().Version;
    }
}
