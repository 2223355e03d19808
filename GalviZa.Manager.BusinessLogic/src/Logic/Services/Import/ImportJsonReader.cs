/*
 * Reads import JSON using the serializer options supplied at construction. ReadImportJson
 * deserializes the whole text into an ImportExportModel. ReadImportConfiguration extracts only the
 * "importConfiguration" property and deserializes that into an ImportConfiguration. Both wrap any
 * failure in ReadImportJsonFailedException, with the original error as the inner exception.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;
using System;
using System.Text.Json;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import;

public class ImportJsonReader : IImportJsonReader
{
    private readonly JsonSerializerOptions serializerOptions;

    public ImportJsonReader(JsonSerializerOptions serializerOptions)
    {
        this.serializerOptions = serializerOptions ?? throw new ArgumentNullException(nameof(serializerOptions));

    }

    public ImportExportModel ReadImportJson(string jsonString)
    {
        // Null or malformed text and converter errors all surface as
        // ReadImportJsonFailedException; the JSON literal null returns a null model without
        // throwing.
        try
        {
            return JsonSerializer.Deserialize<ImportExportModel>(jsonString, serializerOptions);
        }
        catch (Exception e)
        {
            throw new ReadImportJsonFailedException("Error occured while attempting to read import json", e);
        }
    }

    private string GetImportPropertyName(Type type)
    {
        // Uses the dictionary indexer, so a type with no entry throws KeyNotFoundException.
        return ImportExportConstants.ImportExportPropertyNameDictionary[type];
    }

    // read import configuration using a more flexible declarative apporach
    public ImportConfiguration ReadImportConfiguration(string jsonString)
    {       
        try
        {
            var document = JsonDocument.Parse(jsonString);
            var root = document.RootElement;

            // GetProperty matches the name exactly and throws KeyNotFoundException when it is
            // absent, which the catch then wraps; a root that is not an object also throws here.
            var configElement = root.GetProperty("importConfiguration");
                
            // The inner element is turned back into raw text and deserialized, so the same options
            // apply to it. Any other properties on the root are ignored.
            return JsonSerializer.Deserialize<ImportConfiguration>(configElement.GetRawText(), serializerOptions);
        }
        catch (Exception e)
        {
            throw new ReadImportJsonFailedException("Error occured while attempting to read import configuration",e);
        }
    }
}
