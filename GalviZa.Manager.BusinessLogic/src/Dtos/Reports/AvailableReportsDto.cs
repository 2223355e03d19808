/*
 * Lists the reports on offer, each as a ReportView with an identifier and a display name.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Dtos.Reports;

public class AvailableReportsDto
{
    public List<ReportView> Reports { get; set; }
}
