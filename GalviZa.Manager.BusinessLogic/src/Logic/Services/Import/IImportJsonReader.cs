using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;
public interface IImportJsonReader
{
    /// <summary>
    /// Reads the contents of an export .json file provided by the admin UI and converts it to an import-compatible object.
    /// </summary>
    /// <param name="jsonString">The contents of the export .json file.</param>
    ImportExportModel ReadImportJson(string jsonString);

    /// <summary>
    /// Returns just an ImportConfiguration, not the full ImportExportModel that ReadImportJson
    /// builds.
    /// </summary>
    ImportConfiguration ReadImportConfiguration(string jsonString);
}
