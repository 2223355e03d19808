/*
 * Reads an uploaded file into lines, and builds CSV file bytes from headers and row strings.
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalviZa.Manager.BusinessLogic.Services.CsvService;
public interface ICsvService
{
    Task<string[]> GetFileLines(IFormFile file);
    Task<byte[]> CreateFileBytes(IEnumerable<string> headers, IEnumerable<string> rows);
}
