/*
 * Builds LINQ expression trees for user searches, using reflection and the Expression factory
 * methods so the result can be handed to IQueryable.Where. The main search ORs together a prefix
 * match of the query against several string properties of the user. When the query contains a
 * space, a first-name/last-name split is added to it. The SearchOnClaimValue filter adds a match
 * on claim values. The public methods create the "user" parameter and wrap the body in a lambda.
 * The private builders must reference that same ParameterExpression instance for the lambda to be
 * valid.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using GalviZa.Manager.BusinessLogic.Shared.Models;
using GalviZa.Identity;
using Cydetra.CustomIdentity.Models;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.UserQueries
{
    public static class UserSearchExpressions
    {
        /// <summary>
        /// The single-string overload of StartsWith, picked by its parameter types so that the
        /// lookup is not ambiguous among the other overloads.
        /// </summary>
        private static readonly MethodInfo startsWithMethodInfo = typeof(string).GetMethod("StartsWith", new []{typeof(string)});

        /// <summary>
        /// Enumerable.Any(source, predicate), closed over GalviZaClaim, tests whether any
        /// of a user's claims matches.
        /// </summary>
        private static readonly MethodInfo anyMethodMethodInfo =
            typeof(Enumerable).GetMethods(BindingFlags.Public | BindingFlags.Static)
                .First(m => m.Name == "Any" && m.GetParameters().Length == 2)!
                .MakeGenericMethod(typeof(GalviZaClaim));
        
        /// <summary>
        /// The query must contain a space. With none, IndexOf returns -1 and Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static Expression<System.Func<GalviZaUser, bool>> BuildFullNameSearchExpression(string query)
        {
            var user = Expression.Parameter(typeof(GalviZaUser), "user");
            var fullNameExpression = BuildFullNameExpressions(query, user);
            return Expression.Lambda<System.Func<GalviZaUser, bool>>(fullNameExpression, user);
        }
        
        public static Expression<System.Func<GalviZaUser, bool>> BuildStandardSearchExpression(string query, AdvancedFilters advancedFilters)
        {
            var user = Expression.Parameter(typeof(GalviZaUser), "user");
            var standardSearchExpression = BuildStandardSearchExpression(query, advancedFilters, user);
            return Expression.Lambda<System.Func<GalviZaUser, bool>>(standardSearchExpression, user);
        }

        private static Expression BuildFullNameExpressions(string query, ParameterExpression user)
        {
            // Splits at the first space: "ANN LEE" gives "ANN" and "LEE", and "A B C" gives "A"
            // and "B C". The halves are compared exactly as given.
            var indexOfSpace = query.IndexOf(" ", System.StringComparison.Ordinal);
            var firstName = query.Substring(0, indexOfSpace);
            var lastName = query.Substring(indexOfSpace + 1);

            var normalizedFirstName = typeof(GalviZaUser).GetProperty("NormalizedFirstName");
            var normalizedLastName = typeof(GalviZaUser).GetProperty("NormalizedLastName");
        
            var firstNameExpression =
                Expression.Call(Expression.Property(user, normalizedFirstName!), startsWithMethodInfo, Expression.Constant(firstName));
            var lastNameExpression =
                Expression.Call(Expression.Property(user, normalizedLastName!), startsWithMethodInfo, Expression.Constant(lastName));

            // A user matches only when both the first-name prefix and the last-name prefix match.
            return Expression.And(firstNameExpression, lastNameExpression);
        }
        
        private static Expression BuildStandardSearchExpression(string query, AdvancedFilters advancedFilters, ParameterExpression user)
        {
            var searchFields = new[] { "NormalizedFirstName", "NormalizedLastName", "NormalizedEmail", "NormalizedUserName", "Id" };
            
            // It's not the goal of the feature to surface phone numbers searching by default so we exclude it, but we also give the option to include it in the filters as it is a known compromise
            if (advancedFilters is { SearchOnClaimValue: true })
            {
                searchFields = searchFields.Append("PhoneNumber").ToArray();
            }
                
            // Only properties that are strings and are named in searchFields are kept. A listed
            // name with no string property of that name is skipped without error.
            var expressions = typeof(GalviZaUser).GetProperties().Where(prop =>
                    prop.PropertyType == typeof(string) && searchFields.Contains(prop.Name))
                .ToArray()
                .Select(prp => (Expression)Expression.Call(Expression.Property(user, prp),
                    startsWithMethodInfo,
                    Expression.Constant(query)))
                .ToList();

            // For example, "ANN LEE" also matches a user whose first name starts with ANN and
            // whose last name starts with LEE.
            if (query.Contains(' '))
            {
                expressions.Add(BuildFullNameExpressions(query, user));
            }

            // Aggregate has no seed here, so it would throw InvalidOperationException if no
            // properties were selected.
            Expression aggregate = expressions.Aggregate(Expression.Or);

            // A null advancedFilters fails this property pattern, so the claim search is skipped.
            if (advancedFilters is { SearchOnClaimValue: true })
            {
                aggregate = Expression.Or(aggregate, BuildClaimValueSearch(query, user));
            }

            return aggregate;
        }

        /// <summary>
        /// Builds user.Claims.Any(claim =&gt; claim.ClaimValue.ToUpper().StartsWith(query)). Only
        /// the claim value is upper-cased; the query is compared as given.
        /// </summary>
        private static Expression BuildClaimValueSearch(string query, Expression user)
        {
            var claimsProperty = Expression.PropertyOrField(user, "Claims");
            
            var claimParam = Expression.Parameter(typeof(GalviZaClaim), "claim");
            var claimValueToLower = Expression.Call(Expression.PropertyOrField(claimParam, "ClaimValue"), "ToUpper", null);
            
            var startsWithCall = Expression.Constant(query);
            var containsLambda = Expression.Lambda<System.Func<GalviZaClaim, bool>>(
                Expression.Call(claimValueToLower, startsWithMethodInfo, startsWithCall), claimParam);
            
            // Any is a static method, so the instance is null and Claims is passed as its source
            // argument.
            return Expression.Call(null, anyMethodMethodInfo, claimsProperty, containsLambda);
        }
    }
}
