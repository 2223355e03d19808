/*
 * Writes an ImportExportModel as a downloadable JSON file for the export-clients media type. The
 * response first gets an attachment header with a UTC minute-stamped file name. The export writer
 * then streams the model straight into the response body.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc.Formatters;
using System;
using System.Text;
using System.Threading.Tasks;

namespace GalviZa.Manager.Formatters
{
	/// <summary>
	/// Formatter for JSON file outputs(used in the WebAPI) 
	/// </summary>
	public class ExportJsonFileOutputFormatter : TextOutputFormatter
	{
		public ExportJsonFileOutputFormatter()
		{
			SupportedMediaTypes.Add("application/vnd.adminui.export-clients-v3+json");
			SupportedEncodings.Add(Encoding.UTF8);
		}

		/// <summary>
		/// Only the exact ImportExportModel type qualifies, so derived types are not written by
		/// this formatter.
		/// </summary>
		protected override bool CanWriteType(Type type) => type == typeof(ImportExportModel);

		public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context, Encoding selectedEncoding)
		{
			var response = context.HttpContext.Response;

			if (context.Object is ImportExportModel export)
			{
				// The stamp runs year, month, day, hour and minute in UTC, so two exports within
				// the same minute get the same file name.
				var formattedTimestamp = DateTime.UtcNow.ToString("yyyyMMddHHmm");
				var filename = $"adminui-export-{formattedTimestamp}";

				// The header is added before any body bytes are written, because headers cannot
				// change once the body has started.
				response.Headers.Append("Content-Disposition", $"attachment; filename={filename}.json");

				try
				{
					var exportJsonWriter = new ExportJsonWriter(response.Body, SerializerOptions.DefaultJsonSerializerOptions.Options);
					await exportJsonWriter.WriteExport(export);
				}
				catch (Exception exception)
				{
					// The exception is printed and then rethrown, so the request still fails.
					Console.WriteLine(exception);
					throw;
				}
			}
		}
	}
}
