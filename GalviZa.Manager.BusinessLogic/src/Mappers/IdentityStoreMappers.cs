/*
 * Converts identity records between the SSO store's interface types (ISSOUser, ISSOClaim,
 * ISSORole, ISSOClaimType), the local GalviZa entities and the service models. The user
 * conversions fold the phone and verification claims into typed properties on the way in and emit
 * them again as claims on the way out, so ToGalviZaUser and ToSSOUser pair up. Three of the four
 * claim type conversions carry allowed values only for the enum value type. The two enum switches
 * at the end throw ClaimValueTypeMisMatchException for any value they do not list. Several methods
 * return null for a null source; the rest dereference it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using GalviZa.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Identity;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using GalviZa.Manager.BusinessLogic.Models.IdentityStoreModels;
using Microsoft.AspNetCore.Identity;
using Cydetra.CustomIdentity.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Mappers
{
    public static class IdentityStoreMappers
    {
        /// <summary>
        /// Folds the store's reserved claims into typed properties and copies every other claim as
        /// a GalviZaClaim. Logins, tokens and the security stamp are not carried over.
        /// </summary>
        public static GalviZaUser ToGalviZaUser(this ISSOUser user)
        {
            var galviZaUser = new GalviZaUser
            {
                Id = user.Id,
                UserName = user.UserName,
                Email = user.Email,
                ConcurrencyStamp = user.ConcurrencyStamp,
                TwoFactorEnabled = user.TwoFactorEnabled,
                FirstName = user.FirstName,
                LastName = user.LastName,
                IsBlocked = user.IsBlocked,
                IsDeleted = user.IsDeleted,
                LockoutEnabled = user.LockoutEnabled,
                LockoutEnd = user.LockoutEnd
            };

            // Claims are visited in order, so if a user holds two phone_number claims the later
            // one wins.
            foreach (var claim in user.Claims)
            {
                switch (claim.ClaimType)
                {
                    case "phone_number":
                        galviZaUser.PhoneNumber = claim.ClaimValue;
                        break;
                    case "phone_number_verified":
                        // bool.Parse accepts "true" or "false" in any letter case, with
                        // surrounding whitespace. It throws FormatException for anything else,
                        // such as "yes" or "1", and ArgumentNullException for null. ToSSOUser
                        // writes these values as "true" or "false".
                        galviZaUser.PhoneNumberConfirmed = bool.Parse(claim.ClaimValue);
                        break;
                    case "email_verified":
                        galviZaUser.EmailConfirmed = bool.Parse(claim.ClaimValue);
                        break;
                    default:
                        // ToGalviZaClaim keeps the claim's Id but leaves UserId unset.
                        galviZaUser.Claims.Add(claim.ToGalviZaClaim());
                        break;
                }
            }

            return galviZaUser;
        }

        /// <summary>
        /// Fills the normalized name, e-mail and user name fields, which ToGalviZaUser
        /// leaves unset; claims, phone and confirmation flags are not copied.
        /// </summary>
        public static GalviZaUser ToGalviZaUserWithoutClaims(this ISSOUser user, ILookupNormalizer normaliser)
        {
            return new GalviZaUser
            {
                Id = user.Id,
                UserName = user.UserName,
                Email = user.Email,
                ConcurrencyStamp = user.ConcurrencyStamp,
                TwoFactorEnabled = user.TwoFactorEnabled,
                FirstName = user.FirstName,
                LastName = user.LastName,
                IsBlocked = user.IsBlocked,
                IsDeleted = user.IsDeleted,
                LockoutEnabled = user.LockoutEnabled,
                LockoutEnd = user.LockoutEnd,
                NormalizedFirstName = normaliser.NormalizeName(user.FirstName),
                NormalizedLastName = normaliser.NormalizeName(user.LastName),
                NormalizedEmail = normaliser.NormalizeEmail(user.Email),
                NormalizedUserName = normaliser.NormalizeName(user.UserName),
            };
        }

        public static ISSOUser ToSSOUser(this GalviZaUser user)
        {
            if (user == null)
            {
                return null;
            }

            // SecurityStamp is carried this way but not by the reverse mapping, so a round trip
            // through ToGalviZaUser drops it.
            var galviZaUser = new SSOUser
            {
                Id = user.Id,
                UserName = user.UserName,
                Email = user.Email,
                SecurityStamp = user.SecurityStamp,
                ConcurrencyStamp = user.ConcurrencyStamp,
                TwoFactorEnabled = user.TwoFactorEnabled,
                FirstName = user.FirstName,
                LastName = user.LastName,
                IsBlocked = user.IsBlocked,
                IsDeleted = user.IsDeleted,
                LockoutEnabled = user.LockoutEnabled,
                LockoutEnd = user.LockoutEnd
            };
            foreach (var claim in user.Claims)
            {
                galviZaUser.Claims.Add(claim.ToSSOClaim());
            }

            // Logins and tokens pass through without conversion, but ToGalviZaUser does not read
            // them back.
            foreach (var login in user.Logins)
            {
                galviZaUser.Logins.Add(login);
            }

            foreach (var userToken in user.Tokens)
            {
                galviZaUser.Tokens.Add(userToken);
            }

            // A null or empty phone number produces no claim, so it comes back from ToGalviZaUser
            // as an unset PhoneNumber.
            if (!string.IsNullOrEmpty(user.PhoneNumber))
            {
                galviZaUser.Claims.Add(new SSOClaim("phone_number", user.PhoneNumber));
            }

            // Both verification claims are always added. bool.ToString gives "True" or "False",
            // which is lowered here. For example, PhoneNumberConfirmed true becomes "true", and
            // bool.Parse in ToGalviZaUser reads that back as true. Because ToGalviZaUser routes
            // these claims into properties rather than Claims, a round trip does not carry them
            // twice.
            galviZaUser.Claims.Add(new SSOClaim("phone_number_verified", user.PhoneNumberConfirmed.ToString().ToLowerInvariant()));
            galviZaUser.Claims.Add(new SSOClaim("email_verified", user.EmailConfirmed.ToString().ToLowerInvariant()));

            return galviZaUser;
        }

        /// <summary>
        /// Builds a store user from the service model. The service Subject becomes the store Id,
        /// and no security or concurrency stamp is set.
        /// </summary>
        public static ISSOUser ToBaseSSOUser(this User user, ILookupNormalizer normaliser)
        {
            if (user == null)
            {
                return null;
            }

            var galviZaUser = new SSOUser(user.Username)
            {
                Id = user.Subject,
                UserName = user.Username,
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName,
                TwoFactorEnabled = user.TwoFactorEnabled,
                LockoutEnabled = user.LockoutEnabled,
                LockoutEnd = user.LockoutEnd,
                IsBlocked = user.IsBlocked,
                IsDeleted = user.IsDeleted
            };

            foreach (var userClaim in user.Claims)
            {
                // Skips any type/value pair already present on the new user, including one added
                // by an earlier iteration. For example, two ("role","admin") claims yield one.
                if (!galviZaUser.Claims.Any(x => x.ClaimType == userClaim.Type && x.ClaimValue == userClaim.Value))
                {
                    galviZaUser.Claims.Add(new SSOClaim(userClaim.Type, userClaim.Value));
                }
            }

            foreach (var login in user.Logins)
            {
                // Each login is rebuilt as an IdentityUserLogin whose UserId is the Subject,
                // matching the Id set above.
                galviZaUser.Logins.Add(new IdentityUserLogin<string>
                {
                    UserId = user.Subject,
                    LoginProvider = login.LoginProvider,
                    ProviderKey = login.ProviderKey,
                    ProviderDisplayName = login.ProviderDisplayName
                });
            }

            return galviZaUser;
        }

        /// <summary>
        /// The reverse of ToBaseSSOUser: the store user's Id is the Subject. Roles and the TOTP flag
        /// are not held by the store user and are left for the caller.
        /// </summary>
        public static User ToService(this ISSOUser user)
        {
            if (user == null)
            {
                return null;
            }

            // Claims become System.Security.Claims.Claim objects via
            // ToService(ICollection<ISSOClaim>). A null collection on the store user yields an
            // empty list.
            var serviceUser = new User
            {
                Subject = user.Id,
                Username = user.UserName,
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName,
                TwoFactorEnabled = user.TwoFactorEnabled,
                LockoutEnabled = user.LockoutEnabled,
                LockoutEnd = user.LockoutEnd,
                IsBlocked = user.IsBlocked,
                IsDeleted = user.IsDeleted,
                Claims = user.Claims?.ToService() ?? new List<Claim>()
            };

            // Each store login becomes a UserLoginInfo with no user id, since the service user
            // holds that in Subject.
            foreach (var login in user.Logins ?? Enumerable.Empty<IdentityUserLogin<string>>())
            {
                serviceUser.Logins.Add(new UserLoginInfo(login.LoginProvider, login.ProviderKey, login.ProviderDisplayName));
            }

            return serviceUser;
        }

        /// <summary>
        /// A user of the search with roles and claims, with its roles attached.
        /// </summary>
        public static User ToService(this Cydetra.CustomIdentity.Interfaces.Models.UserWithRoleCollection user)
        {
            // Roles are set after the base mapping, which does not fill them. A null Roles list
            // becomes empty, and each role goes through ToService(ISSORole).
            var serviceUser = user.User.ToService();
            serviceUser.Roles = user.Roles?.Select(role => role.ToService()).ToList() ?? new List<GalviZa.Manager.BusinessLogic.Entities.Services.Role>();
            return serviceUser;
        }

        public static ClaimDto ToDto(this ISSOClaim claim)
        {
            // Keeps only type and value; the claim Id is dropped.
            return new ClaimDto(claim.ClaimType, claim.ClaimValue);
        }

        public static UserLoginInfo ToService(this ISSOUserLoginInfo login)
        {
            return new UserLoginInfo(login.LoginProvider, login.ProviderKey, login.ProviderDisplayName);
        }

        public static ISSOClaim ToSSOClaim(this Claim claim)
        {
            // System.Security.Claims.Claim has no Id, so the store claim is built from type and
            // value only.
            return new SSOClaim(claim.Type, claim.Value);
        }

        public static ISSOClaim ToSSOClaim(this GalviZaClaim claim)
        {
            // Unlike the Claim overload, this keeps the claim Id.
            return new SSOClaim
            {
                Id = claim.Id,
                ClaimType = claim.ClaimType,
                ClaimValue = claim.ClaimValue,
            };
        }

        /// <summary>
        /// Used by ToGalviZaUser. UserId is left unset, whereas ToGalviZaClaims stamps it.
        /// </summary>
        private static GalviZaClaim ToGalviZaClaim(this ISSOClaim userClaim)
        {
            return new GalviZaClaim()
            {
                Id = userClaim.Id,
                ClaimType = userClaim.ClaimType,
                ClaimValue = userClaim.ClaimValue
            };
        }

        /// <summary>
        /// Maps only the identity and name fields; claims, flags and lockout stay at their
        /// defaults.
        /// </summary>
        /// <summary>
        /// A user of a role's member search with its role flag.
        /// </summary>
        public static LightweightUserIsInRole ToLightweightUser(this Cydetra.CustomIdentity.Models.UserWithRoleStatus user)
        {
            // Flattens the nested user and its role flag into one object; no other fields of the
            // nested user are read.
            return new LightweightUserIsInRole
            {
                Id = user.User.Id,
                Email = user.User.Email,
                FirstName = user.User.FirstName,
                LastName = user.User.LastName,
                UserName = user.User.UserName,
                IsInRole = user.IsInRole
            };
        }

        public static GalviZaUser ToGalviZaUser(this LightweightUserIsInRole user)
        {
            // The normalized fields are not filled, unlike in ToGalviZaUserWithoutClaims.
            return new GalviZaUser()
            {
                Id = user.Id,
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName,
                UserName = user.UserName
            };
        }

        public static ISSOClaimType ToSSOClaimType(this ClaimType claimType, ILookupNormalizer normalizer)
        {
            // NormalizedName comes from the normalizer, and ConcurrencyStamp is left unset.
            // ValueType starts as string_type, so a blank service value type means string.
            var identityClaimType = new SSOClaimType()
            {
                Id = claimType.Id,
                Name = claimType.Name,
                DisplayName = claimType.DisplayName,
                NormalizedName = normalizer.NormalizeName(claimType.Name),
                Description = claimType.Description,
                IsRequired = claimType.Required,
                IsReserved = claimType.Reserved,
                RegularExpressionValidationRule = claimType.Rule,
                RegularExpressionValidationFailureDescription = claimType.RuleValidationFailureDescription,
                ValueType = SSOClaimValueType.string_type,
                IsUserEditable = claimType.UserEditable
            };

            if (!string.IsNullOrWhiteSpace(claimType.ValueType))
            {
                // This overload of Enum.TryParse is case-sensitive and also accepts numeric text:
                // "enum_type" parses, but "Enum_Type" does not. When parsing fails, parsedType
                // holds the enum's default (zero) value, and that value replaces the string_type
                // set above.
                Enum.TryParse(claimType.ValueType, out SSOClaimValueType parsedType);
                identityClaimType.ValueType = parsedType;
            }

            // Allowed values are copied only for enum_type. For any other type, the store object
            // keeps whatever AllowedValues it was constructed with.
            if (identityClaimType.ValueType == SSOClaimValueType.enum_type)
            {
                identityClaimType.AllowedValues = claimType.AllowedValues;
            }
            
            return identityClaimType;
        }

        public static ClaimType ToService(this ISSOClaimType claimType)
        {
            if (claimType == null)
            {
                return null;
            }

            // ValueType is written as the enum member name, such as "enum_type", which is the same
            // text ToSSOClaimType(ClaimType, ...) parses back.
            var serviceClaimType = new ClaimType
            {
                Id = claimType.Id,
                Name = claimType.Name,
                DisplayName = claimType.DisplayName,
                Description = claimType.Description,
                Required = claimType.IsRequired,
                Reserved = claimType.IsReserved,
                ValueType = claimType.ValueType.ToString(),
                Rule = claimType.RegularExpressionValidationRule,
                RuleValidationFailureDescription = claimType.RegularExpressionValidationFailureDescription,
                UserEditable = claimType.IsUserEditable
            };

            // The service model's AllowedValues are set only for enum_type and otherwise keep
            // their initial value.
            if (claimType.ValueType == SSOClaimValueType.enum_type)
            {
                serviceClaimType.AllowedValues = claimType.AllowedValues.ToList();
            }

            return serviceClaimType;
        }

        public static GalviZaClaimType ToGalviZaClaimType(this ISSOClaimType claimType, ILookupNormalizer normalizer)
        {
            // ValueType goes through ToGalviZaClaimValueType, so an unlisted store value throws
            // ClaimValueTypeMisMatchException while this object is being built.
            var claim = new GalviZaClaimType()
            {
                Id = claimType.Id,
                Name = claimType.Name,
                DisplayName = claimType.DisplayName,
                NormalizedName = normalizer.NormalizeName(claimType.Name),
                Description = claimType.Description,
                Required = claimType.IsRequired,
                Reserved = claimType.IsReserved,
                Rule = claimType.RegularExpressionValidationRule,
                RuleValidationFailureDescription = claimType.RegularExpressionValidationFailureDescription,
                ValueType = claimType.ValueType.ToGalviZaClaimValueType(),
                UserEditable = claimType.IsUserEditable
            };

            if (claim.ValueType == GalviZaClaimValueType.enum_type)
            {
                // Each allowed value becomes a child entry linked back through ClaimTypeId. For
                // example, values "red" and "blue" on a claim type with Id X give two entries,
                // each with ClaimTypeId X.
                claim.AllowedValues = claimType.AllowedValues.Select(value => new GalviZaEnumClaimTypeValue()
                {
                    Value = value,
                    ClaimTypeId = claimType.Id
                }).ToList();
            }

            return claim;
        }

        public static ISSORole ToSSORole(this GalviZa.Manager.BusinessLogic.Entities.Services.Role role, ILookupNormalizer normaliser)
        {
            if (role == null)
            {
                return null;
            }

            // Maps only the scalar fields. Reserved becomes NonEditable, and no claims are
            // attached.
            return new SSORole()
            {
                Id = role.Id,
                Name = role.Name,
                Description = role.Description,
                NonEditable = role.Reserved
            };
        }
        public static GalviZa.Manager.BusinessLogic.Entities.Services.Role ToService(this ISSORole role)
        {
            if (role == null)
            {
                return null;
            }

            return new GalviZa.Manager.BusinessLogic.Entities.Services.Role
            {
                Id = role.Id,
                Name = role.Name,
                Description = role.Description,
                Reserved = role.NonEditable
            };
        }
        public static RoleWithClaims ToServiceWithClaims(this ISSORole role)
        {
            if (role == null)
            {
                return null;
            }

            // Claims go through ToService(ICollection<ISSOClaim>), which returns an empty list for
            // null or empty claims and drops claim Ids.
            return new RoleWithClaims
            {
                Id = role.Id,
                Name = role.Name,
                Description = role.Description,
                Reserved = role.NonEditable,
                Claims = role.Claims.ToService()
            };
        }


        public static GalviZaRole ToGalviZaRole(this SSORole ssoRole, ILookupNormalizer normaliser)
        {
            var result = new GalviZaRole
            {
                Name = ssoRole.Name,
                Id = ssoRole.Id,
                NormalizedName = normaliser.NormalizeName(ssoRole.Name),
                Description = ssoRole.Description,
                Reserved = ssoRole.NonEditable
            };

            // Every store role claim becomes an IdentityRoleClaim tied to the role Id, with its
            // own Id kept. Unlike ToSSORole(GalviZaRole), duplicates are not filtered here.
            foreach (var claim in ssoRole.Claims)
            {
                result.Claims.Add(new IdentityRoleClaim<string>()
                {
                    Id = claim.Id,
                    ClaimType = claim.ClaimType,
                    ClaimValue = claim.ClaimValue,
                    RoleId = ssoRole.Id
                });
            }

            return result;
        }

        public static ISSOClaimType ToSSOClaimType(this GalviZaClaimType claimType)
        {
            // NormalizedName and ConcurrencyStamp are taken as stored rather than recomputed.
            // AllowedValues is mapped for every value type, unwrapping each entry's Value.
            return new SSOClaimType()
            {
                IsRequired = claimType.Required,
                Description = claimType.Description,
                Id = claimType.Id,
                Name = claimType.Name,
                IsReserved = claimType.Reserved,
                RegularExpressionValidationRule = claimType.Rule,
                ConcurrencyStamp = claimType.ConcurrencyStamp,
                RegularExpressionValidationFailureDescription =
                    claimType.RuleValidationFailureDescription,
                DisplayName = claimType.DisplayName,
                NormalizedName = claimType.NormalizedName,
                IsUserEditable = claimType.UserEditable,
                ValueType = claimType.ValueType.ToSSOClaimValueType(),
                AllowedValues = claimType.AllowedValues.Select(ct => ct.Value).ToList()
            };
        }

        public static ISSORole ToIAdminUiRole(this GalviZaRole idxRole)
        {
            // Applies the same scalar mapping as ToSSORole(GalviZaRole), but without claims.
            return new SSORole
            {
                Description = idxRole.Description,
                Id = idxRole.Id,
                Name = idxRole.Name,
                NonEditable = idxRole.Reserved
            };
        }

        public static SSORole ToSSORole(this GalviZaRole idxRole)
        {
            var result = new SSORole
            {
                Description = idxRole.Description,
                Id = idxRole.Id,
                Name = idxRole.Name,
                NonEditable = idxRole.Reserved
            };

            foreach (var idxRoleClaim in idxRole.Claims)
            {
                // Keeps the first claim for each type/value pair, with its Id. For example, two
                // ("scope","read") rows leave only the first row and its Id.
                if (!result.Claims.Any(x => x.ClaimType == idxRoleClaim.ClaimType && x.ClaimValue == idxRoleClaim.ClaimValue))
                {
                    result.Claims.Add(new SSOClaim
                    {
                        Id = idxRoleClaim.Id,
                        ClaimType = idxRoleClaim.ClaimType,
                        ClaimValue = idxRoleClaim.ClaimValue
                    });
                }
            }

            return result;
        }

        public static SSOClaimValueType ToSSOClaimValueType(
            this GalviZaClaimValueType claimValueType)
        {
            // Maps member to member by name. Any value outside the six listed, such as an
            // arbitrary integer cast to the enum, throws ClaimValueTypeMisMatchException.
            switch (claimValueType)
            {
                case GalviZaClaimValueType.numeric_type:
                    return SSOClaimValueType.numeric_type;
                case GalviZaClaimValueType.enum_type:
                    return SSOClaimValueType.enum_type;
                case GalviZaClaimValueType.json_object_type:
                    return SSOClaimValueType.json_object_type;
                case GalviZaClaimValueType.string_type:
                    return SSOClaimValueType.string_type;
                case GalviZaClaimValueType.boolean_type:
                    return SSOClaimValueType.boolean_type;
                case GalviZaClaimValueType.DateTime:
                    return SSOClaimValueType.DateTime;
                default:
                    throw new ClaimValueTypeMisMatchException();
            }
        }

        public static GalviZaClaimValueType ToGalviZaClaimValueType(
            this SSOClaimValueType claimValueType)
        {
            // The inverse of ToSSOClaimValueType, with the same six pairs and the same exception
            // for anything else.
            switch (claimValueType)
            {
                case SSOClaimValueType.numeric_type:
                    return GalviZaClaimValueType.numeric_type;
                case SSOClaimValueType.enum_type:
                    return GalviZaClaimValueType.enum_type;
                case SSOClaimValueType.json_object_type:
                    return GalviZaClaimValueType.json_object_type;
                case SSOClaimValueType.string_type:
                    return GalviZaClaimValueType.string_type;
                case SSOClaimValueType.boolean_type:
                    return GalviZaClaimValueType.boolean_type;
                case SSOClaimValueType.DateTime:
                    return GalviZaClaimValueType.DateTime;
                default:
                    throw new ClaimValueTypeMisMatchException();
            }
        }

        public static ISSOUserLoginInfo ToSSoUserLoginInfo(this UserLoginInfo userLoginInfo)
        {
            return new SSOUserLoginInfo(userLoginInfo.LoginProvider, userLoginInfo.ProviderKey, userLoginInfo.ProviderDisplayName);
        }

        public static IList<GalviZaClaim> ToGalviZaClaims(this ICollection<ISSOClaim> claims, string id)
        {
            // Null or empty input gives a new empty list.
            if (claims == null || claims.Count == 0)
            {
                return new List<GalviZaClaim>();
            }

            // Stamps the given id as UserId on every claim and keeps each claim's own Id.
            return claims.Select(x => new GalviZaClaim() { Id = x.Id, UserId = id, ClaimType = x.ClaimType, ClaimValue = x.ClaimValue }).ToList();
        }

        public static IList<Claim> ToService(this ICollection<ISSOClaim> claims)
        {
            // Null or empty input gives a new empty list rather than null.
            if (claims == null || claims.Count == 0)
            {
                return new List<Claim>();
            }

            // Only type and value are passed to Claim, so the store claim Ids are lost.
            return claims.Select(x => new Claim(x.ClaimType, x.ClaimValue)).ToList();
        }
    }
}
