/*
 * Builds readable audit text for a created object, or for an old/new pair, from the property
 * values or differences that the injected comparator returns. Each property name goes through the
 * localizer for its display label. Entries are joined as "A, B", and collection values become
 * parenthesised comma lists through ConvertCollectionToCsvString, which both builders share. If
 * building fails, the exception is logged and an empty string is returned instead of being
 * propagated.
 */
using GalviZa.Manager.BusinessLogic.Logic.Services;
using IdentityServer4.Extensions;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Linq;

namespace GalviZa.Manager.Api.AuditDescription
{
    public class AuditDescriptionService : IAuditDescriptionService
    {
        private readonly IStringLocalizer localizer;
        private readonly IObjectPropertyComparator objectPropertyComparator;
        private readonly ILogger<AuditDescriptionService> logger;
        
        public AuditDescriptionService(IStringLocalizer localizer, IObjectPropertyComparator 
            objectPropertyComparator, ILogger<AuditDescriptionService> logger)
        {
            this.localizer = localizer;
            this.objectPropertyComparator = objectPropertyComparator;
            this.logger = logger;
        }

        /// <summary>
        /// Skips properties that are null, render as empty text, or are empty collections, so an
        /// object with nothing set gives "".
        /// </summary>
        public string BuildCreateDescription<T>(T createObject)
        {
            try
            {
                var properties = objectPropertyComparator.GetPropertyValues(createObject);
                var description = "";
                
                foreach (var prop in properties)
                {
                    string str;
                    // A collection is listed element by element, because its own ToString would
                    // not show its contents.
                    if (prop.Value is ICollection collection)
                    {
                        if (collection.Count == 0)
                        {
                            continue;
                        }
                        str = localizer[prop.PropertyName].Value + ": (" + ConvertCollectionToCsvString(collection) + ")";
                    }
                    else
                    {
                        // A value counts as empty here if it is null or its ToString is null or
                        // empty.
                        if (prop.Value == null || prop.Value.ToString().IsNullOrEmpty())
                        {
                            continue;
                        }
                        str = string.Format("{0}: {1}", localizer[prop.PropertyName].Value, prop.Value);
                    }
                    // The first entry stands alone, and later ones add a comma and a space, so two
                    // entries give "Name: Bob, Tags: (x, y)".
                    description = description.IsNullOrEmpty() ? str : string.Join(',', description, " " + str);
                }
                
                return description;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error creating create description for audit record");
                return "";
            }
        }

        public string BuildUpdateDifferencesDescription<T>(T oldObject, T newObject)
        {
            try
            {
                var differences = objectPropertyComparator.Diff(oldObject, newObject);            
                var description = "";
                
                foreach (var diff in differences)
                {
                    string str;
                    // Only a difference with collections on both sides is listed element by
                    // element, and it is skipped only when both are empty. If just one side is a
                    // collection, the difference falls through to the plain ToString branch below.
                    if (diff.Previous is ICollection lastDataCollection && diff.New is ICollection newDataCollection)
                    {
                        if (lastDataCollection.Count == 0 && newDataCollection.Count == 0)
                        {
                            continue;
                        }
                        var previousDataString = ConvertCollectionToCsvString(lastDataCollection);
                        var newDataString = ConvertCollectionToCsvString(newDataCollection);
                        str = localizer[diff.PropertyName].Value + ": (" + previousDataString + ") => (" + newDataString + ")";
                    }
                    else
                    {
                        // A null side prints as nothing, so a value that was added shows as
                        // "Label:  => 5".
                        str = localizer[diff.PropertyName].Value + ": " + string.Format("{0} => {1}", diff.Previous ?? "", diff.New ?? "");
                    }
                    description = description.IsNullOrEmpty() ? str : string.Join(',', description, " " + str);
                }
                
                return description;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error creating update description for audit record");
                return "";
            }
        }

        /// <summary>
        /// Joins the element ToString results with ", ", for example [1, 2, 3] gives "1, 2, 3". A
        /// null element throws here, and the calling builder catches it.
        /// </summary>
        public string ConvertCollectionToCsvString(ICollection collection)
        {
            return collection.Cast<object>().Aggregate("", (current, value) => current.IsNullOrEmpty() ? 
                value.ToString() : string.Join(',', current, " " + value.ToString()));
        }
    }
}
