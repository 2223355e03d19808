/*
 * Binds request bodies of the import-clients media type into a CompleteImportDto. The whole body
 * is read as text, and the import reader then parses that same string twice: once for the import
 * data and once for the import configuration. Any parsing exception is logged and turned into a
 * formatter failure instead of propagating.
 */
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using GalviZa.Manager.Models;
using SerializerOptions = GalviZa.Manager.Models.SerializerOptions;
using GalviZa.Manager.UI.Extensions;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace GalviZa.Manager.Formatters
{
	/// <summary>
	/// Formatter for JSON file inputs(used in the WebAPI)
	/// </summary>
	public class CompleteImportJsonFileInputFormatter : TextInputFormatter
	{
		private static readonly Encoding[] AdditionalEncodings = { Encoding.UTF8 };
		private readonly IImportJsonReader importJsonReader;

		/// <summary>
		/// The public constructor builds a reader with the shared default serializer options, and
		/// the internal one lets another reader be supplied.
		/// </summary>
		public CompleteImportJsonFileInputFormatter() : this(new ImportJsonReader(SerializerOptions.DefaultJsonSerializerOptions.Options))
		{
		}

		internal CompleteImportJsonFileInputFormatter(IImportJsonReader importJsonReader)
		{
			this.importJsonReader = importJsonReader ?? throw new ArgumentNullException(nameof(importJsonReader));
			SupportedMediaTypes.Add("application/vnd.adminui.import-clients-v1+json");
			foreach (Encoding encoding in AdditionalEncodings)
			{
				SupportedEncodings.Add(encoding);
			}
		}

		/// <summary>
		/// Matches when CompleteImportDto can be assigned to the requested type, so the DTO itself
		/// or any of its base types or interfaces is accepted.
		/// </summary>
		protected override bool CanReadType(Type type) => type.IsAssignableFrom(typeof(CompleteImportDto));

		public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
		{
			var serviceProvider = context.HttpContext.RequestServices;
			// The logger is resolved per request from the request's services, under the validation
			// formatter's logger category.
			var logger = serviceProvider.TryGetService<ILogger<ValidateImportJsonFileInputFormatter>>();

			using var reader = new StreamReader(context.HttpContext.Request.Body, encoding);
			var content = await reader.ReadToEndAsync();

			return await ReadJsonFile(content, logger);
		}

		public Task<InputFormatterResult> ReadJsonFile(string content, ILogger logger)
		{
			try
			{
				// Both reads take the full body text, so a failure in either one discards the
				// whole DTO.
				var dto = new CompleteImportDto
				{
					Import = importJsonReader.ReadImportJson(content),
					ImportConfig = importJsonReader.ReadImportConfiguration(content)
				};

				return InputFormatterResult.SuccessAsync(dto);
			}
			catch (Exception exception)
			{
				logger.LogError(exception, "CompleteImportJsonFileInputFormatter: Could not read import json");
				// FailureAsync lets model binding report the body as invalid rather than surfacing
				// the exception.
				return InputFormatterResult.FailureAsync();
			}
		}
	}
}
