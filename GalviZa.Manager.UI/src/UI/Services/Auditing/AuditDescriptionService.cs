/*
 * Builds human-readable descriptions for audit records. A create description lists each non-empty
 * property value of an object, and an update description lists each property difference as old =>
 * new. Property names are passed through the localizer as labels, entries are joined with ", ",
 * and any exception is logged and turned into an empty string.
 */
using System;
using System.Collections;
using System.Linq;
using Microsoft.Extensions.Logging;

using GalviZa.Manager.Auditing;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using Microsoft.Extensions.Localization;

namespace GalviZa.Manager.UI.Services.Auditing;

public class AuditDescriptionService : IAuditDescriptionService
{
    private IStringLocalizer _localizer;
    private readonly IObjectPropertyComparator _objectPropertyComparator;
    private readonly ILogger<AuditDescriptionService>? _logger;
    public AuditDescriptionService(IStringLocalizer localizer, IObjectPropertyComparator objectPropertyComparator, ILogger<AuditDescriptionService>? logger)
    {
        _localizer = localizer;
        _objectPropertyComparator = objectPropertyComparator;
        _logger = logger;
    }
    public string BuildCreateDescription<T>(T createObject)
    {
        try
        {
            var propertyValues = _objectPropertyComparator.GetPropertyValues(createObject);

            var retVal = "";
            foreach (var propertyValue in propertyValues)
            {
                string line;
                // Collections are checked before the null test; strings are not ICollection and
                // take the scalar branch.
                if (propertyValue.Value is ICollection c)
                {
                    if (c.Count == 0)
                    {
                        continue;
                    }
                    line = $"{_localizer[propertyValue.PropertyName].Value}: ({ConvertCollectionToCsvString(c)})";
                }
                else
                {
                    // Null values and values whose text is empty are left out of the create
                    // description.
                    if (propertyValue.Value == null || string.IsNullOrEmpty(propertyValue.Value.ToString()))
                    {
                        continue;
                    }
                    line = $"{_localizer[propertyValue.PropertyName].Value}: {propertyValue.Value}";
                }
                
                // Joining with "," plus a leading space gives "Name: app, Enabled: True" for two
                // entries; the first entry has no separator.
                retVal = !string.IsNullOrEmpty(retVal) ? string.Join(",", retVal, $" {line}") : line;
            }

            return retVal;
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Error creating create description for audit record");
            return "";
        }
    }

    public string BuildUpdateDifferencesDescription<T>(T oldObject, T newObject)
    {
        try
        {
            var propertyDiff = _objectPropertyComparator.Diff(oldObject, newObject);

            var retVal = "";
            foreach (var property in propertyDiff)
            {
                string line;
                // The collection form is used only when both sides are collections; otherwise both
                // values are formatted with ToString in the branch below.
                if (property.Previous is ICollection c1 && property.New is ICollection c2)
                {
                    if (c1.Count == 0 && c2.Count == 0)
                    {
                        continue;
                    }
                    var prev = ConvertCollectionToCsvString(c1);
                    var next = ConvertCollectionToCsvString(c2);
                    line = $"{_localizer[property.PropertyName].Value}: " +
                           $"({prev}) => ({next})";
                }
                else
                {
                    // Null sides print as empty text, so a new value gives "Name:  => app".
                    line = $"{_localizer[property.PropertyName].Value}: {property.Previous ?? ""} => {property.New ?? ""}";
                }

                retVal = !string.IsNullOrEmpty(retVal) ? string.Join(",", retVal, $" {line}") : line;
            }

            return retVal;
        }
        catch (Exception e)
        {
            _logger?.LogError(e, "Error creating update description for audit record");
            return "";
        }
    }

    public string ConvertCollectionToCsvString(ICollection collection)
    {
        // Items are joined with ", ", e.g. [a, b, c] gives "a, b, c" and an empty collection gives
        // "". While the text so far is empty the next item starts afresh, so ["", "b"] gives "b";
        // a null first item throws, which the callers turn into an empty description.
        return collection.Cast<Object>().Aggregate("", (current, value) => (!string.IsNullOrEmpty(current) ? string.Join(",", current, $" {value}") : value.ToString()) ?? string.Empty);
    }
}
