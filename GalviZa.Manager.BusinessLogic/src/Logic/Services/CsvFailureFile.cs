/*
 * Holds CSV header fields and a list of rows that starts empty; each row is kept as one whole
 * string.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Logic.Services;

public class CsvFailureFile
{
    public CsvFailureFile(string[] header)
    {
        Headers = header;
        Rows = new List<string>();
    }

    public string[] Headers { get; }

    public List<string> Rows { get; set; }
}
