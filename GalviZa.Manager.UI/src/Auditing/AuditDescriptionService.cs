/*
 * Turns objects into readable, localized audit text: a creation summary of each populated
 * property, or an update summary of each changed property as old => new. Property values and
 * differences come from the injected comparator, and each label is the localizer's text for the
 * property name. Collections are flattened into comma-separated lists in parentheses. Both
 * builders catch any exception, log it and return an empty string, so callers get a blank
 * description instead of a failed request.
 */
using GalviZa.Manager.BusinessLogic.Logic.Services;
using GalviZa.Manager.Models;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GalviZa.Manager.Auditing
{
    public class AuditDescriptionService : IAuditDescriptionService
    {
        private readonly IStringLocalizer localizer;
        private readonly IObjectPropertyComparator objectPropertyComparator;
        private readonly ILogger<AuditDescriptionService> logger;

        public AuditDescriptionService(IStringLocalizer localizer, IObjectPropertyComparator objectPropertyComparator, ILogger<AuditDescriptionService> logger)
        {
            this.localizer = localizer;
            this.objectPropertyComparator = objectPropertyComparator;
            this.logger = logger;
        }

        /// <summary>
        /// Example, with labels localizing to themselves: Name = "App", Scopes = [a, b], Notes = ""
        /// and Tags = [] give "Name: App, Scopes: (a, b)". Empty collections and values whose text
        /// is null or empty are left out.
        /// </summary>
        public string BuildCreateDescription<T>(T createObject)
        {
            try
            {
                var properties = objectPropertyComparator.GetPropertyValues(createObject);
                var result = "";
                foreach (var p in properties)
                {
                    string desc;
                    // Collections are tested before the empty-text check, so a non-empty
                    // collection is listed by its items rather than by its own ToString.
                    if (p.Value is ICollection collection)
                    {
                        if (collection.Count == 0)
                        {
                            continue;
                        }
                        desc = $"{localizer[p.PropertyName].Value}: ({ConvertCollectionToCsvString(collection)})";
                    }
                    else if (string.IsNullOrEmpty(p.Value?.ToString()))
                    {
                        continue;
                    }
                    else
                    {
                        desc = $"{localizer[p.PropertyName].Value}: {p.Value}";
                    }

                    // Joining with ',' plus a leading space on the new part puts ", " between
                    // entries; the first entry is taken as is, so the result never starts with a
                    // separator.
                    result = string.IsNullOrEmpty(result) ? desc : string.Join(',', result, " " + desc);
                }
                return result;
            }
            catch (Exception e)
            {
                // this is auditing, it should not destroy the server
                logger.LogError(e, "Error creating create description for audit record");
                return "";
            }
        }

        /// <summary>
        /// Each difference becomes "Label: old =&gt; new"; for example, Previous "A" and New "B"
        /// give "Label: A =&gt; B", and a null side prints as empty text. An empty result means
        /// either no differences or a caught and logged failure.
        /// </summary>
        public string BuildUpdateDifferencesDescription<T>(T oldObject, T newObject)
        {
            try
            {
                var differences = objectPropertyComparator.Diff(oldObject, newObject);
                var result = "";
                foreach (var p in differences)
                {
                    string desc;
                    // Both sides must be collections to be listed in parentheses; if only one side
                    // is, the pair falls to the plain branch and prints via ToString. A pair of
                    // two empty collections is dropped.
                    if (p.Previous is ICollection oldCollection && p.New is ICollection newCollection)
                    {
                        if (oldCollection.Count == 0 && newCollection.Count == 0)
                        {
                            continue;
                        }
                        var oldStr = ConvertCollectionToCsvString(oldCollection);
                        var newStr = ConvertCollectionToCsvString(newCollection);
                        desc = $"{localizer[p.PropertyName].Value}: " +
                                        $"({oldStr}) => ({newStr})";
                    }
                    else
                    {
                        desc = $"{localizer[p.PropertyName].Value}: {p.Previous ?? ""} => {p.New ?? ""}";
                    }

                    result = string.IsNullOrEmpty(result) ? desc : string.Join(',', result, " " + desc);
                }
                return result;
            }
            catch (Exception e)
            {
                // this is auditing, it should not destroy the server
                logger.LogError(e, "Error creating update description for audit record");
                return "";
            }
        }

        /// <summary>
        /// Items are joined as "a, b, c" using each item's ToString; an empty collection gives "".
        /// </summary>
        public string ConvertCollectionToCsvString(ICollection collection)
        {
            return collection.Cast<object>().Aggregate("", (current, value) => string.IsNullOrEmpty(current) ? value.ToString() : string.Join(',', current, " " + value.ToString()));
        }
    }
}
