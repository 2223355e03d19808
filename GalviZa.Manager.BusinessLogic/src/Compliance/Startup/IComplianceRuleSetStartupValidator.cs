/*
 * Contract for checking rule sets at startup, returning the resulting messages as strings.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Compliance.Startup
{
    public interface IComplianceRuleSetStartupValidator
    {
        IReadOnlyList<string> Validate();
    }
}
