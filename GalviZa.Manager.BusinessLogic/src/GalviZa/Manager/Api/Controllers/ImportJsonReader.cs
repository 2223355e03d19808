/*
 * Parses import JSON text into an ImportExportModel, and separately pulls an optional import
 * configuration section from JSON text. Each top-level section's property name is looked up by
 * entity type in a constant dictionary through GetImportPropertyName. Parsing errors, conversion
 * errors and lookup errors are all rethrown as ReadImportJsonFailedException, with the original
 * exception attached.
 */
using GalviZa.Manager.BusinessLogic.Entities.Export;
using GalviZa.Manager.BusinessLogic.Entities.Import;
using GalviZa.Manager.BusinessLogic.Logic.Services.Export;
using GalviZa.Manager.BusinessLogic.Logic.Services.Import;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace GalviZa.Manager.Api.Controllers
{
	public class ImportJsonReader : IImportJsonReader
	{
		public ImportExportModel ReadImportJson(string jsonString)
		{
			try
			{
				var result = new ImportExportModel();
				
				JObject parseResult = JObject.Parse(jsonString);

				// There is no null-conditional here, so a missing metadata property makes ToObject
				// run on null and the resulting exception gets wrapped; the collection sections
				// below are optional.
				result.Metadata = parseResult[GetImportPropertyName(typeof(ImportExportMetadata))].ToObject<ImportExportMetadata>();

				var clients = parseResult[GetImportPropertyName(typeof(ImportExportClient))]?.ToObject<List<ImportExportClient>>();

				// A missing section gives null and is skipped, so only sections present in the
				// JSON add items to the model's lists.
				if (clients != null)
				{
					result.Clients.AddRange(clients);
				}

				var claimTypes = parseResult[GetImportPropertyName(typeof(ImportExportClaimType))]?.ToObject<List<ImportExportClaimType>>();

				if (claimTypes != null)
				{
					result.ClaimTypes.AddRange(claimTypes);
				}

				var identityResources = parseResult[GetImportPropertyName(typeof(ImportExportIdentityResource))]?.ToObject<List<ImportExportIdentityResource>>();

				if (identityResources != null)
				{
					result.IdentityResources.AddRange(identityResources);
				}

				var protectedResources = parseResult[GetImportPropertyName(typeof(ImportExportProtectedResource))]?.ToObject<List<ImportExportProtectedResource>>();

				if (protectedResources != null)
				{
					result.ProtectedResources.AddRange(protectedResources);
				}

				return result;
			}
			catch (Exception ex)
			{
				throw new ReadImportJsonFailedException("Error occured while attempting to read import json", ex);
			}
		}

		private string GetImportPropertyName(Type type)
		{
			// The dictionary indexer throws KeyNotFoundException for an unmapped type, which the
			// calling method wraps.
			return ImportExportConstants.ImportExportPropertyNameDictionary[type];
		}

		public ImportConfiguration ReadImportConfiguration(string jsonString)
		{
			try
			{
				JObject parseResult = JObject.Parse(jsonString);

				// Returns null when the JSON has no importConfiguration property, instead of
				// throwing.
				return parseResult["importConfiguration"]?.ToObject<ImportConfiguration>();
			}
			catch (Exception ex)
			{
				throw new ReadImportJsonFailedException("Error occured while attempting to read import configuration", ex);
			}
		}
	}
}
