/*
 * Declares a reader that turns JSON text into an import model or an import configuration.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;

namespace GalviZa.Manager.Api.Controllers
{
	public interface IImportJsonReader
	{
		ImportExportModel ReadImportJson(string jsonString);
        ImportConfiguration ReadImportConfiguration(string jsonString);
	}
}
