/*
 * Describes one resource in an import: its identifier, the imported and existing versions of type
 * T, and the ImportAction chosen for it, all set through the constructor.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

    public class ImportResourceReport<T>
    {
        public string Identifier { get; set; }
        public T ImportedResource { get; set; }
        public T ExistingResource { get; set; }
        public ImportAction Action { get; set; }

        public ImportResourceReport(string identifier, T importedResource, T existingResource, ImportAction action)
        {
            Identifier = identifier;
            ImportedResource = importedResource;
            ExistingResource = existingResource;
            Action = action;
        }
    }
