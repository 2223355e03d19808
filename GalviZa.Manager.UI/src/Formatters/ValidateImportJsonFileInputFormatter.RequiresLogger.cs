/*
 * Binds request bodies of the import-validation media type into a ValidateImportDto. That DTO
 * holds only the parsed import data, without the import configuration. The body is read whole as
 * text and handed to the import reader, and a parse exception is logged and reported as a
 * formatter failure. A logger must be registered, because reading a request throws
 * MissingDependencyException without one.
 */
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using GalviZa.Manager.Models;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Logging;
using Cydetra.Enforcer.AspNetCore;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace GalviZa.Manager.Formatters
{
	/// <summary>
	/// Formatter for JSON file inputs(used in the WebAPI) 
	/// </summary>
	public class ValidateImportJsonFileInputFormatter : TextInputFormatter
	{
		private static readonly Encoding[] AdditionalEncodings = { Encoding.UTF8 };
		private readonly IImportJsonReader importJsonReader;

		/// <summary>
		/// Only this parameterless constructor is reachable from outside, and it builds a reader
		/// with the shared default serializer options.
		/// </summary>
		public ValidateImportJsonFileInputFormatter() : this(new ImportJsonReader(SerializerOptions.DefaultJsonSerializerOptions.Options))
		{
		}

		private ValidateImportJsonFileInputFormatter(IImportJsonReader importJsonReader)
		{
			this.importJsonReader = importJsonReader ?? throw new ArgumentNullException(nameof(importJsonReader));
			SupportedMediaTypes.Add("application/vnd.adminui.import-clients-validation-v1+json");
			foreach (Encoding encoding in AdditionalEncodings)
			{
				SupportedEncodings.Add(encoding);
			}
		}

		/// <summary>
		/// Accepts any requested type that ValidateImportDto can be assigned to, such as the DTO
		/// itself or object.
		/// </summary>
		protected override bool CanReadType(Type type) => type.IsAssignableFrom(typeof(ValidateImportDto));

		public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
		{
			var serviceProvider = context.HttpContext.RequestServices;

			// The lookup result is cast with as, so a missing registration yields null and throws
			// before the body is read.
			var logger = serviceProvider.GetService(typeof(ILogger<ValidateImportJsonFileInputFormatter>)) as ILogger
			             ?? throw new MissingDependencyException("Failed to obtain ILogger");

			using var reader = new StreamReader(context.HttpContext.Request.Body, encoding);
			var content = await reader.ReadToEndAsync();

			return  await ReadJsonFile(content, logger);
		}
		
		private Task<InputFormatterResult> ReadJsonFile(string content, ILogger logger)
		{
			try
			{
				var dto = new ValidateImportDto
				{
					Import = importJsonReader.ReadImportJson(content)
				};

				// Success carries the DTO into model binding, and the configuration section is
				// never read here.
				return InputFormatterResult.SuccessAsync(dto);
			}
			catch (Exception exception)
			{
				// Logging and returning FailureAsync makes model binding mark the body invalid
				// rather than rethrowing.
				logger.LogError(exception, "ValidateImportJsonFileInputFormatter: Could not read import json");
				return InputFormatterResult.FailureAsync();
			}
        }
    }
}
