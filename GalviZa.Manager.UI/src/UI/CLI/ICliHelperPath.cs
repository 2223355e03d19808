/*
 * Exposes a single path string for the CLI helper.
 */
namespace GalviZa.Manager.UI.CLI;

public interface ICliHelperPath
{
    string Path { get; }
}
