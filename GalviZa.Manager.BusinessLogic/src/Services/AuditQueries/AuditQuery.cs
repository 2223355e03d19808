using System;
using System.Collections.Generic;
using System.Globalization;

namespace GalviZa.Manager.BusinessLogic.Services.AuditQueries;

/// <summary>
/// A search of the audit trail: a time range, the optional filters (each matched exactly), the
/// page and the order by time (newest first unless changed).
/// </summary>
public class AuditQuery
{
    public AuditQuery(DateTime from, DateTime to)
    {
        From = from;
        To = to;
    }

    public DateTime From { get; }
    public DateTime To { get; }
    public string Action { get; set; }
    public string Resource { get; set; }
    public string ResourceType { get; set; }
    public string Subject { get; set; }
    public string SubjectType { get; set; }
    public string Source { get; set; }
    public bool? Success { get; set; }
    public int? PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 25;
    public bool OrderDescending { get; set; } = true;

    /// <summary>
    /// The search in words, for the audit entry that records it.
    /// </summary>
    public string GetSuccessString()
    {
        var filters = new List<string>();
        Add(filters, "action", Action);
        Add(filters, "resource", Resource);
        Add(filters, "resource type", ResourceType);
        Add(filters, "subject", Subject);
        Add(filters, "subject type", SubjectType);
        Add(filters, "source", Source);
        Add(filters, "success", Success?.ToString());
        var range = $"between {Format(From)} and {Format(To)}";
        return filters.Count == 0 ? range : $"{range} where {string.Join(", ", filters)}";
    }

    public override string ToString() =>
        $"from={Format(From)};to={Format(To)};action={Action};resource={Resource};resourceType={ResourceType};" +
        $"subject={Subject};subjectType={SubjectType};source={Source};success={Success};" +
        $"page={PageNumber};pageSize={PageSize};sort={(OrderDescending ? "-when" : "when")}";

    private static void Add(List<string> filters, string name, string value)
    {
        if (!string.IsNullOrEmpty(value)) filters.Add($"{name} is {value}");
    }

    private static string Format(DateTime time) => time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
}
