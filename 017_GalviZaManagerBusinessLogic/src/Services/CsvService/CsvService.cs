using System.Text;
using Microsoft.AspNetCore.Http;

namespace GalviZa.Manager.BusinessLogic.Services.CsvService;

/// <summary>
/// Reads an uploaded CSV file as its lines, and writes a CSV file (UTF-8) from a header and rows.
/// </summary>
public class CsvService : ICsvService
{
    /// <summary>
    /// The file's non-blank lines, in order, without their line endings.
    /// </summary>
    public async Task<string[]> GetFileLines(IFormFile file)
    {
        ArgumentNullException.ThrowIfNull(file);

        using var reader = new StreamReader(file.OpenReadStream(), Encoding.UTF8);
        var content = await reader.ReadToEndAsync();
        return content.Split(["\r\n", "\n"], StringSplitOptions.None)
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .ToArray();
    }

    public Task<byte[]> CreateFileBytes(IEnumerable<string> headers, IEnumerable<string> rows)
    {
        var lines = new[] { string.Join(",", headers ?? []) }.Concat(rows ?? []);
        return Task.FromResult(Encoding.UTF8.GetBytes(string.Join("\r\n", lines) + "\r\n"));
    }
}
