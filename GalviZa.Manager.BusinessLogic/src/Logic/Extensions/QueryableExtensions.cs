/*
 * Projects a query into new instances of T that copy only the named members. For example,
 * SelectMembers("Id", "Name") builds e => new T { Id = e.Id, Name = e.Name }, and all other
 * members keep their defaults.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace GalviZa.Manager.BusinessLogic.Logic.Extensions
{
    public static class QueryableExtensions
    {
        public static IQueryable<T> SelectMembers<T>(this IQueryable<T> source, params string[] memberNames)
        {
            var parameter = Expression.Parameter(typeof(T), "e");
            // An unknown name makes PropertyOrField throw ArgumentException while the projection
            // is built.
            var bindings = memberNames
                .Select(name => Expression.PropertyOrField(parameter, name))
                .Select(member => Expression.Bind(member.Member, member));
            var selector = Expression.Lambda<Func<T, T>>(
                Expression.MemberInit(Expression.New(typeof(T)),
                    bindings), parameter);
            return source.Select(selector);
        }
    }
}
