/*
 * Seeds a new identity resource with the defaults of Duende's Entity Framework IdentityResource
 * entity, copying its settings and flattening its claim and property child entities.
 */
using System;
using System.Linq;
using GalviZa.Manager.Models;
using Duende.IdentityServer.EntityFramework.Entities;

namespace GalviZa.Manager.BusinessLogic.Entities.Services;

/// <summary>
/// Entity based on Duende resource
/// </summary>
public class DuendeIdentityResource : IdentityResource
{
	/// <summary>
	/// Initializes a new instance with Duende's defaults
	/// </summary>
	public DuendeIdentityResource()
    {
		var obj = new global::Duende.IdentityServer.EntityFramework.Entities.IdentityResource();

        this.Enabled = obj.Enabled;
        this.Name = obj.Name;
        this.DisplayName = obj.DisplayName;
        this.Description = obj.Description;
        this.Required = obj.Required;
        this.Emphasize = obj.Emphasize;
        this.ShowInDiscoveryDocument = obj.ShowInDiscoveryDocument;
        // Only each claim entity's Type is kept; if the collection is null, the ?. operators leave
        // UserClaims null.
        this.UserClaims = obj.UserClaims?.Select(x => x.Type)?.ToList();
        this.Properties = obj.Properties?.ToDictionary(x => x.Key, x => x.Value);
        this.NonEditable = obj.NonEditable;
    }

  
}
