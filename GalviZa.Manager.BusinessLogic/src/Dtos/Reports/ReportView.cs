/*
 * Pairs a report's identifier with its display name; the constructor sets both, and both stay
 * settable afterwards.
 */
namespace GalviZa.Manager.BusinessLogic.Dtos.Reports;

public class ReportView
{
    public ReportView(string identifier, string displayName)
    {
        Identifier = identifier;
        DisplayName = displayName;
    }
        
    public string Identifier { get; set; }
    public string DisplayName { get; set; }
}
