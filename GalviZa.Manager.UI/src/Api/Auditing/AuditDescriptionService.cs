/*
 * Builds localized, human-readable audit text for a newly created object and for the changes
 * between two versions of an object. Both builders get property name/value pairs from the injected
 * comparator, translate each property name through the localizer, and join the entries as "Name:
 * value" separated by ", ". Collections are rendered as parenthesized lists by
 * ConvertCollectionToCsvString. Any exception is logged and turned into an empty string, so
 * auditing failures do not reach the caller.
 */
using System;
using System.Linq;
using GalviZa.Manager.BusinessLogic.Logic.Services;
using IdentityServer4.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace GalviZa.Manager.Api.Auditing;

public class AuditDescriptionService : IAuditDescriptionService
{
    private readonly IStringLocalizer localizer;
    private readonly IObjectPropertyComparator objectPropertyComparator;
    private readonly ILogger<AuditDescriptionService> logger;

    public AuditDescriptionService(IStringLocalizer localizer, IObjectPropertyComparator objectPropertyComparator,
        ILogger<AuditDescriptionService> logger)
    {
        this.localizer = localizer;
        this.objectPropertyComparator = objectPropertyComparator;
        this.logger = logger;
    }

    public string BuildCreateDescription<T>(T createObject)
    {
        try
        {
            var propertyValues = objectPropertyComparator.GetPropertyValues(createObject);
            var createDescription = "";

            foreach (var propertyValue in propertyValues)
            {
                string description;

                // Collections are tested first because an empty collection is neither null nor
                // empty text, so the scalar check below would not skip it.
                if (propertyValue.Value is System.Collections.ICollection collection)
                {
                    if (collection.Count == 0) continue;

                    description = $"{localizer[propertyValue.PropertyName].Value}: ({ConvertCollectionToCsvString(collection)})";
                }
                else
                {
                    // Null values and values whose text is empty are left out, so only populated
                    // properties appear.
                    if (propertyValue.Value == null || propertyValue.Value.ToString().IsNullOrEmpty()) continue;

                    description = $"{localizer[propertyValue.PropertyName].Value}: {propertyValue.Value}";
                }

                // The first entry is taken as is; later ones are appended as "prev, next", e.g.
                // "Name: A" then "Code: 7" gives "Name: A, Code: 7".
                createDescription = createDescription.IsNullOrEmpty() ? description : string.Join(',', createDescription, " " + description);
            }

            return createDescription;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error creating create description for audit record");
            return "";
        }
    }

    public string BuildUpdateDifferencesDescription<T>(T oldObject, T newObject)
    {
        try
        {
            var propertyDifferences = objectPropertyComparator.Diff(oldObject, newObject);
            var updateDescription = "";

            foreach (var propertyDifference in propertyDifferences)
            {
                string description;

                // The list form is used only when both sides are collections; otherwise the pair
                // goes to the scalar branch.
                if (propertyDifference.Previous is System.Collections.ICollection previousValueCollection &&
                    propertyDifference.New is System.Collections.ICollection newValueCollection)
                {
                    if (previousValueCollection.Count == 0 && newValueCollection.Count == 0) continue;

                    var previous = ConvertCollectionToCsvString(previousValueCollection);
                    var @new = ConvertCollectionToCsvString(newValueCollection);

                    description = localizer[propertyDifference.PropertyName].Value + ": " + $"({previous}) => ({@new})";
                }
                else
                {
                    // A null side prints as nothing, e.g. "Status:  => Active".
                    description = $"{localizer[propertyDifference.PropertyName].Value}: {propertyDifference.Previous ?? ""} => {propertyDifference.New ?? ""}";
                }

                updateDescription = updateDescription.IsNullOrEmpty() ? description : string.Join(',', updateDescription, " " + description);
            }

            return updateDescription;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error creating update description for audit record");
            return "";
        }
    }

    public string ConvertCollectionToCsvString(System.Collections.ICollection collection)
    {
        // Each element is rendered with ToString and joined with ", ", e.g. [1, 2, 3] gives "1, 2,
        // 3", and an empty collection gives "". A null element throws, which the builders catch.
        return collection.Cast<object>().Aggregate("", (current, value) => current.IsNullOrEmpty() ? value.ToString() : string.Join(',', current, " " + value.ToString()));
    }
}
