/*
 * Serializes an ImportExportModel as JSON onto a stream, using the options given at construction.
 * The stream belongs to the caller and is neither flushed nor disposed here.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public class ExportJsonWriter
{
    private readonly Stream stream;
    private JsonSerializerOptions jsonSerializerOptions;
        
    public ExportJsonWriter(Stream stream, JsonSerializerOptions jsonSerializerOptions)
    {
        // Both arguments are required, so a null throws at construction rather than on the first
        // write.
        this.stream = stream ?? throw new ArgumentNullException(nameof(stream));
        this.jsonSerializerOptions = jsonSerializerOptions ?? throw new ArgumentNullException(nameof(jsonSerializerOptions));
    }

    public async Task WriteExport(ImportExportModel exportResult)
    {
        // Writes asynchronously; exceptions from serialization or from the stream propagate to the
        // caller.
        await JsonSerializer.SerializeAsync(stream, exportResult, jsonSerializerOptions);
    }
}
