/*
 * Turns sort-key enums into LINQ ordering for users, roles and claim types, and checks key lists
 * for contradictions. Each entity has two ApplyOrdering overloads. The one on an unordered source
 * starts the sort with OrderBy, and the one on an already ordered source appends with ThenBy. A
 * caller therefore applies the first key to the plain source and each later key to the result.
 * Because the ordered types are the more specific receivers, C# picks the appending overload once
 * a sort has begun. Validate works on the key list alone and touches no query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviZa.Identity;
using Cydetra.CustomIdentity.Enums;
using Cydetra.CustomIdentity.Models;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using Cydetra.CustomIdentity.Interfaces;


namespace GalviZa.Manager.BusinessLogic.Logic.Extensions
{
    public static class QueriableExtensions
    {
        /// <summary>
        /// Starts the user sort. Name keys sort by FirstName and break ties by LastName, both in
        /// the same direction. Any value outside the six handled keys throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static IOrderedQueryable<GalviZaUser> ApplyOrdering(this IQueryable<GalviZaUser> queryable, UserOrderBy orderBy)
        {
            switch (orderBy)
            {
                case UserOrderBy.UserNameAscending:
                    return queryable.OrderBy(x => x.UserName);
                case UserOrderBy.UserNameDescending:
                    return queryable.OrderByDescending(x => x.UserName);
                case UserOrderBy.NameAscending:
                    return queryable.OrderBy(x => x.FirstName)
                        .ThenBy(x => x.LastName);
                case UserOrderBy.NameDescending:
                    return queryable.OrderByDescending(x => x.FirstName)
                        .ThenByDescending(x => x.LastName);
                case UserOrderBy.EmailAscending:
                    return queryable.OrderBy(x => x.Email);
                case UserOrderBy.EmailDescending:
                    return queryable.OrderByDescending(x => x.Email);
                default:
                    throw new ArgumentOutOfRangeException(nameof(orderBy), orderBy, $"Unrecognized orderby value recieve of {orderBy}.");
            }
        }

        /// <summary>
        /// Appends a user key after an existing sort. Unlike the starting overload, an unhandled
        /// value returns the query unchanged rather than throwing, so that key is ignored.
        /// </summary>
        public static IOrderedQueryable<GalviZaUser> ApplyOrdering(this IOrderedQueryable<GalviZaUser> queryable, UserOrderBy orderBy)
        {
            switch (orderBy)
            {
                case UserOrderBy.UserNameAscending:
                    return queryable.ThenBy(x => x.UserName);
                case UserOrderBy.UserNameDescending:
                    return queryable.ThenByDescending(x => x.UserName);
                case UserOrderBy.NameAscending:
                    return queryable.ThenBy(x => x.FirstName)
                        .ThenBy(x => x.LastName);
                case UserOrderBy.NameDescending:
                    return queryable.ThenByDescending(x => x.FirstName)
                        .ThenByDescending(x => x.LastName);
                case UserOrderBy.EmailAscending:
                    return queryable.ThenBy(x => x.Email);
                case UserOrderBy.EmailDescending:
                    return queryable.ThenByDescending(x => x.Email);
                default:

                    return queryable;
            }
        }

        /// <summary>
        /// Roles sort only by Name; any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static IOrderedQueryable<GalviZaRole> ApplyOrdering(this IQueryable<GalviZaRole> queryable, RoleOrderBy orderBy)
        {
            switch (orderBy)
            {
                case RoleOrderBy.NameAscending:
                    return queryable.OrderBy(x => x.Name);
                case RoleOrderBy.NameDescending:
                    return queryable.OrderByDescending(x => x.Name);

                default:
                    throw new ArgumentOutOfRangeException(nameof(orderBy), orderBy, $"Unrecognized orderby value recieve of {orderBy}.");
            }
        }

        /// <summary>
        /// Appends a role Name key; any other value leaves the existing sort as it is.
        /// </summary>
        public static IOrderedQueryable<GalviZaRole> ApplyOrdering(this IOrderedQueryable<GalviZaRole> queryable, RoleOrderBy orderBy)
        {
            switch (orderBy)
            {
                case RoleOrderBy.NameAscending:
                    return queryable.ThenBy(x => x.Name);
                case RoleOrderBy.NameDescending:
                    return queryable.ThenByDescending(x => x.Name);
                default:
                    return queryable;
            }
        }

        /// <summary>
        /// Claim types are ordered in memory on IEnumerable, not translated into a query. Boolean
        /// keys put false before true when ascending. ValueType is compared as the text from
        /// ToString, so its order is textual.
        /// </summary>
        public static IOrderedEnumerable<ISSOClaimType> ApplyOrdering(this IEnumerable<ISSOClaimType> queryable, ClaimTypeOrderBy orderBy)
        {
            switch (orderBy)
            {
                case ClaimTypeOrderBy.NameAscending:
                    return queryable.OrderBy(x => x.Name);
                case ClaimTypeOrderBy.NameDescending:
                    return queryable.OrderByDescending(x => x.Name);
                case ClaimTypeOrderBy.RequiredAcending:
                    return queryable.OrderBy(x => x.IsRequired);
                case ClaimTypeOrderBy.RequiredDescending:
                    return queryable.OrderByDescending(x => x.IsRequired);
                case ClaimTypeOrderBy.ValueTypeAscending:
                    return queryable.OrderBy(x => x.ValueType.ToString());
                case ClaimTypeOrderBy.ValueTypeDescending:
                    return queryable.OrderByDescending(x => x.ValueType.ToString());
                case ClaimTypeOrderBy.UserEditableAscending:
                    return queryable.OrderBy(x => x.IsUserEditable);
                case ClaimTypeOrderBy.UserEditableDescending:
                    return queryable.OrderByDescending(x => x.IsUserEditable);
                default:
                    throw new ArgumentOutOfRangeException(nameof(orderBy), orderBy, $"Unrecognized orderby value recieve of {orderBy}.");
            }
        }

        /// <summary>
        /// Appends a claim-type key. Unlike the user and role appending overloads, an unhandled
        /// value throws here too.
        /// </summary>
        public static IOrderedEnumerable<ISSOClaimType> ApplyOrdering(this IOrderedEnumerable<ISSOClaimType> queryable, ClaimTypeOrderBy orderBy)
        {
            switch (orderBy)
            {
                case ClaimTypeOrderBy.NameAscending:
                    return queryable.ThenBy(x => x.Name);
                case ClaimTypeOrderBy.NameDescending:
                    return queryable.ThenByDescending(x => x.Name);
                case ClaimTypeOrderBy.RequiredAcending:
                    return queryable.ThenBy(x => x.IsRequired);
                case ClaimTypeOrderBy.RequiredDescending:
                    return queryable.ThenByDescending(x => x.IsRequired);
                case ClaimTypeOrderBy.ValueTypeAscending:
                    return queryable.ThenBy(x => x.ValueType.ToString());
                case ClaimTypeOrderBy.ValueTypeDescending:
                    return queryable.ThenByDescending(x => x.ValueType.ToString());
                case ClaimTypeOrderBy.UserEditableAscending:
                    return queryable.ThenBy(x => x.IsUserEditable);
                case ClaimTypeOrderBy.UserEditableDescending:
                    return queryable.ThenByDescending(x => x.IsUserEditable);
                default:
                    throw new ArgumentOutOfRangeException(nameof(orderBy), orderBy, $"Unrecognized orderby value recieve of {orderBy}.");
            }
        }

        /// <summary>
        /// Returns false only when one field appears in both directions, e.g. [EmailAscending,
        /// EmailDescending]. [NameAscending, EmailDescending], repeats of one direction and an
        /// empty list all pass. A null list throws NullReferenceException at the first Contains.
        /// </summary>
        public static bool Validate(this IList<UserOrderBy> orderBy)
        {
            if (orderBy.Contains(UserOrderBy.UserNameAscending) && orderBy.Contains(UserOrderBy.UserNameDescending))
            {
                return false;
            }

            if (orderBy.Contains(UserOrderBy.EmailAscending) && orderBy.Contains(UserOrderBy.EmailDescending))
            {
                return false;
            }

            if (orderBy.Contains(UserOrderBy.NameAscending) && orderBy.Contains(UserOrderBy.NameDescending))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only NameAscending together with NameDescending is rejected; every other list, including
        /// an empty one, is valid.
        /// </summary>
        public static bool Validate(this IList<RoleOrderBy> orderBy)
        {
            if (orderBy.Contains(RoleOrderBy.NameAscending) && orderBy.Contains(RoleOrderBy.NameDescending))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the four claim-type fields pairwise, so [RequiredAcending, NameDescending] passes
        /// while [RequiredAcending, RequiredDescending] fails.
        /// </summary>
        public static bool Validate(this IList<ClaimTypeOrderBy> orderBy)
        {
            if (orderBy.Contains(ClaimTypeOrderBy.NameAscending) && orderBy.Contains(ClaimTypeOrderBy.NameDescending))
            {
                return false;
            }

            if (orderBy.Contains(ClaimTypeOrderBy.RequiredAcending) && orderBy.Contains(ClaimTypeOrderBy.RequiredDescending))
            {
                return false;
            }

            if (orderBy.Contains(ClaimTypeOrderBy.ValueTypeAscending) && orderBy.Contains(ClaimTypeOrderBy.ValueTypeDescending))
            {
                return false;
            }

            if (orderBy.Contains(ClaimTypeOrderBy.UserEditableAscending) && orderBy.Contains(ClaimTypeOrderBy.UserEditableDescending))
            {
                return false;
            }

            return true;
        }
    }   
}
