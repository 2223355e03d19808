using System.Globalization;
using System.Text;
using GalviZa.Manager.Models.Audit;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace GalviZa.Manager.Formatters;

/// <summary>
/// Writes the audit routes' text/csv responses (the internal audit controller's SetCsvContentType,
/// the routes' Produces): a page of audit query results as a header line and one line per row, a
/// refusal's message (BadRequest with a string) as it is, and a refusal's failure advice (Unauthorized
/// with a list of strings) one line each.
/// </summary>
public class AuditCsvOutputFormatter : TextOutputFormatter
{
    public AuditCsvOutputFormatter()
    {
        SupportedMediaTypes.Add("text/csv");
        SupportedEncodings.Add(Encoding.UTF8);
    }

    protected override bool CanWriteType(Type type) =>
        typeof(AuditQueryResults).IsAssignableFrom(type) || type == typeof(string) || typeof(IEnumerable<string>).IsAssignableFrom(type);

    public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context, Encoding selectedEncoding)
    {
        await using var writer = context.WriterFactory(context.HttpContext.Response.Body, selectedEncoding);
        if (context.Object is not AuditQueryResults results)
        {
            await writer.WriteAsync(context.Object is IEnumerable<string> lines ? string.Join("\n", lines) : context.Object as string);
            return;
        }

        await writer.WriteAsync("When,Source,Action,Succeeded,SubjectType,SubjectIdentifier,SubjectName,ResourceType,ResourceIdentifier,ResourceName,Description\n");
        foreach (var row in results.Results)
        {
            var fields = new[]
            {
                row.When.ToString("o", CultureInfo.InvariantCulture), row.Source, row.Action, row.Succeeded ? "true" : "false",
                row.Subject?.Type, row.Subject?.Identifier, row.Subject?.Name,
                row.Resource?.Type, row.Resource?.Identifier, row.Resource?.Name, row.Description
            };
            await writer.WriteAsync(string.Join(",", fields.Select(Escape)) + "\n");
        }
    }

    // A field holding a comma, a quote or a line break is quoted, its quotes doubled.
    private static string Escape(string field) =>
        field is null || field.IndexOfAny([',', '"', '\r', '\n']) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
}
