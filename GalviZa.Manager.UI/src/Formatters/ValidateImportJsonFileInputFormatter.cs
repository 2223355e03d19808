using System.Text;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.Models;
using SerializerOptions = GalviZa.Manager.Models.SerializerOptions;
using Microsoft.Extensions.Logging;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using Microsoft.AspNetCore.Mvc.Formatters;

namespace GalviZa.Manager.Formatters;

/// <summary>
/// Parses an uploaded import file into a ValidateImportDto for validation only; only UTF-8 bodies
/// are accepted.
/// </summary>
public class ValidateImportJsonFileInputFormatter : TextInputFormatter
{
    private static readonly Encoding[] supportedEncodings = [Encoding.UTF8];

    private readonly IImportJsonReader importJsonReader;

    /// <summary>
    /// Use this constructor when registering custom formatters in ASP.NET Core
    /// </summary>
    public ValidateImportJsonFileInputFormatter() : this(new ImportJsonReader(SerializerOptions.DefaultJsonSerializerOptions.Options))
    {
       
    }

    /// <summary>
    /// This constructor is for unit tests
    /// </summary>
    internal ValidateImportJsonFileInputFormatter(IImportJsonReader importJsonReader)
    {
        // A null reader is rejected here rather than failing later on the first request.
        this.importJsonReader = importJsonReader ?? throw new ArgumentNullException(nameof(importJsonReader));
        SupportedMediaTypes.Add("application/vnd.adminui.import-clients-validation-v1+json");

        foreach (var encoding in supportedEncodings)
        {
            SupportedEncodings.Add(encoding);
        }
    }

    /// <summary>
    /// Defines types that can be handled by this formatter. 
    /// (To handle subclasses, we use a type assignability check)
    /// </summary>
    /// <param name="type">The type to perform the assignability check against.</param>
    /// <returns>Whether or not this formatter ia applicable.</returns>
    protected override bool CanReadType(Type type) => type.IsAssignableFrom(typeof(ValidateImportDto));

    public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
    {
        var serviceProvider = context.HttpContext.RequestServices;
        // The logger is resolved per request because formatters are created before the service
        // container exists; it can be null if no logger is registered.
        var logger = serviceProvider.GetService(typeof(ILogger<ValidateImportJsonFileInputFormatter>)) as ILogger;

        using var reader = new StreamReader(context.HttpContext.Request.Body, encoding);
        var content = await reader.ReadToEndAsync();
        return await ReadJsonFile(content, logger);
    }

    /// <summary>
    /// this method can be used without dependency from ASP.NET Core to read from a json string
    /// </summary>
    public Task<InputFormatterResult> ReadJsonFile(string content, ILogger logger)
    {
        try
        {
            var validationDto = new ValidateImportDto
            {
                Import = importJsonReader.ReadImportJson(content)
            };

            return InputFormatterResult.SuccessAsync(validationDto);
        }
        catch (Exception ex)
        {
            // If the logger is null this line throws, replacing the failure result with an
            // exception.
            logger.LogError(ex, $"{nameof(ValidateImportJsonFileInputFormatter)}: Could not read import json");
            return InputFormatterResult.FailureAsync();
        }
    }
}
