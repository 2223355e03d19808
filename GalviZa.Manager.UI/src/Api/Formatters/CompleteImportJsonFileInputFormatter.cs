/*
 * Lets MVC bind a UTF-8 request body of one vendor JSON media type to a CompleteImportDto.
 * ReadRequestBodyAsync buffers the whole body into a string and hands it to ReadJsonFile.
 * ReadJsonFile passes that same string to the import reader twice, once for the import data and
 * once for the import configuration. Any exception from either read is logged and turned into a
 * formatter failure instead of escaping to the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using GalviZa.Manager.Api.Models;
using SerializerOptions = GalviZa.Manager.Api.Models.SerializerOptions;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.Api.Formatters
{
    public class CompleteImportJsonFileInputFormatter : TextInputFormatter
    {
        /// <summary>
        /// UTF-8 is the only encoding registered, so it is the only one the base TextInputFormatter
        /// will pass to ReadRequestBodyAsync.
        /// </summary>
        private static readonly Encoding[] supportedEncodings = { Encoding.UTF8 };

        private readonly IImportJsonReader importJsonReader;

        /// <summary>
        /// Used when the formatter is built without a supplied reader; it makes a reader from the
        /// shared default serializer options.
        /// </summary>
        public CompleteImportJsonFileInputFormatter() : this(
            new ImportJsonReader(SerializerOptions.DefaultJsonSerializerOptions.Options)
        )
        {
        }

        /// <summary>
        /// Lets a reader be supplied directly; a null reader throws before any media type or
        /// encoding is registered.
        /// </summary>
        internal CompleteImportJsonFileInputFormatter(IImportJsonReader importJsonReader)
        {
            this.importJsonReader = importJsonReader ?? throw new ArgumentNullException(nameof(importJsonReader));
            // MVC considers this formatter only for requests whose content type matches this
            // vendor media type.
            SupportedMediaTypes.Add("application/vnd.adminui.import-clients-v1+json");
            foreach (var supportedEncoding in supportedEncodings)
            {
                SupportedEncodings.Add(supportedEncoding);
            }
        }

        /// <summary>
        /// True when the target type is CompleteImportDto or one of its base types or interfaces;
        /// for example, object passes, while a class derived from CompleteImportDto does not.
        /// </summary>
        protected override bool CanReadType(Type type) => type.IsAssignableFrom(typeof(CompleteImportDto));

        public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
        {
            var serviceProvider = context.HttpContext.RequestServices;
            var logger = serviceProvider.GetService(typeof(ILogger<ValidateImportJsonFileInputFormatter>)) as ILogger;

            using var reader = new StreamReader(context.HttpContext.Request.Body, encoding);
            // The body is read fully into memory because ReadJsonFile parses the same text twice.
            var content = await reader.ReadToEndAsync();

            return await ReadJsonFile(content, logger);
        }

        public Task<InputFormatterResult> ReadJsonFile(string content, ILogger logger)
        {
            try
            {
                // Both reads take the full content, and the DTO is created only if both succeed,
                // so a partial result is never returned.
                var completeImport = new CompleteImportDto()
                {
                    Import = importJsonReader.ReadImportJson(content),
                    ImportConfig = importJsonReader.ReadImportConfiguration(content)
                };
                return InputFormatterResult.SuccessAsync(completeImport);
            }
            catch (Exception exception)
            {
                logger.LogError(exception, "CompleteImportJsonFileInputFormatter: Could not read import json");
                // A failure result makes MVC treat the body as not bindable rather than surfacing
                // the exception.
                return InputFormatterResult.FailureAsync();
            }
        }
    }
}
