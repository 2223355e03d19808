/*
 * Holds shared import/export constants: display labels for identity and protected resources, the
 * JSON property name for each exported type, and a message for a version mismatch.
 */
using System;
using System.Collections.Generic;
using GalviZa.Manager.BusinessLogic.Entities.Export;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export;

public static class ImportExportConstants
{
    public const string IdentityResourceDisplayType = "Identity";
    public const string ProtectedResourceDisplayType = "Protected";
        
    /// <summary>
    /// Keyed by CLR type; looking up a type that is not listed throws KeyNotFoundException, and
    /// ImportJsonReader.GetImportPropertyName does such a lookup.
    /// </summary>
    public static readonly Dictionary<Type, string> ImportExportPropertyNameDictionary = new Dictionary<Type, string>
    {
        {typeof(ImportExportMetadata), "metadata"},
        {typeof(ImportExportClient), "clients"},
        {typeof(ImportExportIdentityResource), "identityResources"},
        {typeof(ImportExportProtectedResource), "protectedResources"},
        {typeof(ImportExportClaimType), "claimTypes"},
    };
        
    /// <summary>
    /// Message text for an import whose export version is incompatible.
    /// </summary>
    public static readonly string ImportVersionMismatch = "Incompatible Export Version";
}
