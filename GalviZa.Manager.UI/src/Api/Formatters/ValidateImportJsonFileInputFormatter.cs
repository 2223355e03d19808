/*
 * Turns a request body of the import-clients validation media type into a ValidateImportDto for
 * MVC model binding. ReadRequestBodyAsync decodes the whole body with the negotiated encoding and
 * passes the text to ReadJsonFile, which delegates parsing to an IImportJsonReader. Any exception
 * from parsing is logged and reported as a formatter failure instead of propagating.
 */
using GalviZa.Manager.Api.Models;
using SerializerOptions = GalviZa.Manager.Api.Models.SerializerOptions;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;

namespace GalviZa.Manager.Api.Formatters
{
    public class ValidateImportJsonFileInputFormatter : TextInputFormatter
    {
        private readonly IImportJsonReader importJsonReader;

        /// <summary>
        /// Uses the shared default serializer options; the internal constructor lets another reader
        /// be supplied.
        /// </summary>
        public ValidateImportJsonFileInputFormatter() : this(new ImportJsonReader(SerializerOptions.DefaultJsonSerializerOptions.Options))
        {
        }

        internal ValidateImportJsonFileInputFormatter(IImportJsonReader importJsonReader)
        {
            this.importJsonReader = importJsonReader ?? throw new ArgumentNullException(nameof(importJsonReader));

            SupportedMediaTypes.Add("application/vnd.adminui.import-clients-validation-v1+json");

            foreach (var supportedEncoding in supportedEncodings)
            {
                SupportedEncodings.Add(supportedEncoding);
            }
        }

        protected override bool CanReadType(Type type)
        {
            // True when the parameter type is ValidateImportDto or any base type or interface of
            // it, object included.
            return type.IsAssignableFrom(typeof(ValidateImportDto));
        }

        public async override Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, System.Text.Encoding encoding)
        {
            var serviceProvider = context.HttpContext.RequestServices;
            var logger = serviceProvider.GetService(typeof(ILogger<ValidateImportJsonFileInputFormatter>)) as ILogger;
            using (var reader = new StreamReader(context.HttpContext.Request.Body, encoding))
            {
                var content = await reader.ReadToEndAsync();
                return await ReadJsonFile(content, logger);
            }
        }

        public Task<InputFormatterResult> ReadJsonFile(string content, ILogger logger)
        {
            try
            {
                var import = new ValidateImportDto()
                {
                    Import = importJsonReader.ReadImportJson(content)
                };

                return InputFormatterResult.SuccessAsync(import);
            }
            catch (Exception e)
            {
                // A failure result makes model binding record an invalid body rather than throw.
                logger.LogError(e, "ValidateImportJsonFileInputFormatter: Could not read import json");
                return InputFormatterResult.FailureAsync();
            }
        }

        /// <summary>
        /// Static, so it is filled before the constructor copies it into SupportedEncodings; only
        /// UTF-8 is offered.
        /// </summary>
        private static readonly System.Text.Encoding[] supportedEncodings = new System.Text.Encoding[]
        {
            System.Text.Encoding.UTF8
        };
    }
}
