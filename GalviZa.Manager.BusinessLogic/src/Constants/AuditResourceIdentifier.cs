/*
 * Defines the audit resource identifier All as an asterisk, held in a static readonly string
 * rather than a constant.
 */
namespace GalviZa.Manager.BusinessLogic.Constants;

public class AuditResourceIdentifier
{
    public static readonly string All = "*";
}
