/*
 * Builds, in the constructor, the fixed identity entities the admin UI needs: one administrator
 * role and a list of reserved claim types. The claim types are the standard OpenID Connect user
 * claims plus "role". Each is marked reserved and not required, and has a name normalized to upper
 * case for lookups. The configuration argument is only null-checked; nothing in it shapes the
 * entities.
 */
using System;
using System.Collections.Generic;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Configuration;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Logic.Bootstrap;

public class IdentityBootstrapEntityStore
{
    public IdentityBootstrapEntityStore(IAdminUIConfiguration adminUiConfiguration)
    {
        ArgumentNullException.ThrowIfNull(argument: adminUiConfiguration, paramName: nameof(adminUiConfiguration));

        // NonEditable is set to true so this role is flagged as fixed.
        this.AdminUiRole = new SSORole
        {
            Name = "AdminUI Administrator", Description = "Administrator for AdminUI", NonEditable = true
        };

        // Value types follow the claim meaning: the two *_verified claims are Bool, birthdate is
        // DateTime and the rest are String. None of them has a description.
        this.AdminUiClaimTypes = new List<SSOClaimType>
        {
            CreateReservedClaimType(name: "sub", displayName: "Subject", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "name", displayName: "Name", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "given_name", displayName: "Given Name", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "family_name", displayName: "Family Name", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "middle_name", displayName: "Middle Name", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "nickname", displayName: "Nickname", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "preferred_username", displayName: "Preferred Username", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "profile", displayName: "Profile", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "picture", displayName: "Picture", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "website", displayName: "Website", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "email", displayName: "Email", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "email_verified", displayName: "Email Verified", description: null, type: SSOClaimValueType.Bool),
            CreateReservedClaimType(name: "gender", displayName: "Gender", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "birthdate", displayName: "Birthdate", description: null, type: SSOClaimValueType.DateTime),
            CreateReservedClaimType(name: "zoneinfo", displayName: "Zone Info", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "locale", displayName: "Locale", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "phone_number", displayName: "Phone Number", description: null, type: SSOClaimValueType.String),
            CreateReservedClaimType(name: "phone_number_verified", displayName: "Phone Number Verified", description: null, type: SSOClaimValueType.Bool)
        };

        // Role is appended after the initializer, so the finished list holds 19 entries with role
        // last.
        this.AdminUiClaimTypes.Add(item: CreateReservedClaimType(name: "role", displayName: "Role", description: null, type: SSOClaimValueType.String));
    }

    /// <summary>
    /// Created in the constructor; the public setter lets a caller replace it afterwards.
    /// </summary>
    public SSORole AdminUiRole { get; set; }

    public List<SSOClaimType> AdminUiClaimTypes { get; set; }

    /// <summary>
    /// Every claim type built here has IsReserved true and IsRequired false, so none of them counts
    /// as a required claim type.
    /// </summary>
    private static SSOClaimType CreateReservedClaimType(string name, string displayName, string description,
        SSOClaimValueType type)
    {
        // A new normalizer is made on each call; it upper-cases with the invariant culture, e.g.
        // "given_name" becomes "GIVEN_NAME".
        var normalizer = new UpperInvariantLookupNormalizer();
        return new SSOClaimType
        {
            Name = name,
            DisplayName = displayName,
            NormalizedName = normalizer.NormalizeName(name: name),
            Description = description,
            ValueType = type,
            IsRequired = false,
            IsReserved = true
        };
    }
}
