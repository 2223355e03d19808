/*
 * Pairs a resource identifier with the property differences found for it during import.
 */
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Logic.Services;

namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    public class ImportResourceConflicts
    {
        public List<PropertyDifference> Conflicts { get; set; }
        public string Identifier { get; set; }
    }
}
