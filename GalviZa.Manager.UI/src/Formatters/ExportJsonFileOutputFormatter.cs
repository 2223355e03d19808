/*
 * Writes ImportExportModel responses for the export media type as a downloadable JSON file,
 * streamed by ExportJsonWriter straight into the response body.
 */
using System.Text;
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;
using GalviZa.Manager.Models;
using SerializerOptions = GalviZa.Manager.Models.SerializerOptions;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace GalviZa.Manager.Formatters;

public class ExportJsonFileOutputFormatter : TextOutputFormatter
{
    public ExportJsonFileOutputFormatter()
    {
        SupportedMediaTypes.Add("application/vnd.adminui.export-clients-v3+json");
        SupportedEncodings.Add(Encoding.UTF8);
    }

    protected override bool CanWriteType(Type type) =>
        type == typeof(ImportExportModel);

    public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context, Encoding selectedEncoding)
    {
        var response = context.HttpContext.Response;
        // Any other object writes nothing; CanWriteType already limits selection to
        // ImportExportModel.
        if (context.Object is not ImportExportModel import)
        {
            return;
        }
     
        // Stamp in UTC to the minute, so an export at 14:05 gets a name ending in 1405 and then
        // ".json".
        var fileDate = DateTime.UtcNow.ToString("yyyyMMddHHmm");
        var filename = "adminui-export-" + fileDate;

        response.Headers.Append("Content-Disposition", "attachment; filename=" + filename + ".json");

        try
        {
            var jsonWriter = new ExportJsonWriter(response.Body, SerializerOptions.DefaultJsonSerializerOptions.Options);
            await jsonWriter.WriteExport(import);
        }
        catch (Exception e)
        {
            // The error goes to the console and is rethrown, so the pipeline still sees the
            // failure.
            Console.WriteLine(e);
            throw;
        }
    }
}
