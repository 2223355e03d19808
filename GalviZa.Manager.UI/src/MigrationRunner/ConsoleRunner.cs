/*
 * Base for console commands: subclasses implement Run, and Help prints a text resource embedded in
 * the executing assembly to the console.
 */
using System.Reflection;
using GalviZa.Manager.BusinessLogic.Configuration;
using GalviZa.Manager.UI.Extensions;

namespace GalviZa.Manager.MigrationRunner;

public abstract class ConsoleRunner : IConsoleRunner
{
    public abstract void Run(IAdminUIConfiguration config);

    public void Help(string resource)
    {
        var assembly = Assembly.GetExecutingAssembly();

        // A missing resource name yields a null stream, which the StreamReader constructor rejects
        // with an exception.
        using var stream = assembly.GetManifestResourceStream(resource);
        using var reader = new StreamReader(stream!);

        var text = reader.ReadToEnd();

        Console.WriteLine(text);
    }
}
