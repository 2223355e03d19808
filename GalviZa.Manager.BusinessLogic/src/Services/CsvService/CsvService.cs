using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Services.CsvService;

/// <summary>
/// Reads an uploaded CSV file as its non-blank lines, and writes headers and rows back as a CSV file
/// (the user bulk import's failure file).
/// </summary>
public class CsvService : ICsvService
{
    public async Task<string[]> GetFileLines(IFormFile file)
    {
        using var reader = new StreamReader(file.OpenReadStream());
        var text = await reader.ReadToEndAsync();
        return text.Split('\n').Select(line => line.TrimEnd('\r')).Where(line => !string.IsNullOrWhiteSpace(line)).ToArray();
    }

    public Task<byte[]> CreateFileBytes(IEnumerable<string> headers, IEnumerable<string> rows)
    {
        var lines = new[] { string.Join(",", headers) }.Concat(rows);
        return Task.FromResult(Encoding.UTF8.GetBytes(string.Join("\n", lines) + "\n"));
    }
}
