/*
 * Compares two objects of the same type property by property using reflection. GetPropertyValues
 * reads the public properties of the compile-time type T, skipping those marked
 * IgnorePropertyComparison and flagging collection types. Diff takes both snapshots, pairs them by
 * property name and yields a PropertyDifference wherever PropertyValue.Equals reports a change.
 * Arguments are checked when the method is called, but property values are read only when the
 * result is enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
	/// <summary>
	/// Marker attribute. Properties carrying it are skipped by GetPropertyValues and therefore
	/// never appear in Diff results.
	/// </summary>
	public class IgnorePropertyComparison : Attribute { }

	public class ReflectionObjectPropertyComparator : IObjectPropertyComparator
	{
		public IEnumerable<PropertyDifference> Diff<T>(T old, T nextValue)
		{
			// The null checks sit outside the local iterator, so they throw immediately instead of
			// on first enumeration.
			if (old == null) throw new ArgumentNullException(nameof(old));
			if (nextValue == null) throw new ArgumentNullException(nameof(nextValue));

			return DiffIterator();

			IEnumerable<PropertyDifference> DiffIterator()
			{
				// Both snapshots come from typeof(T), so they share the same keys, which makes the
				// lookup in newProperties safe.
				var oldProperties = GetPropertyValues(old).ToDictionary(pv => pv.PropertyName, pv => pv);
				var newProperties = GetPropertyValues(nextValue).ToDictionary(pv => pv.PropertyName, pv => pv);

				foreach (var key in oldProperties.Keys)
				{
					var oldPropertyValue = oldProperties[key];
					var newPropertyValue = newProperties[key];

					// Equality follows PropertyValue.Equals, so an old list [1,2] and a new list
					// [2,1] produce no difference.
					if (oldPropertyValue.Equals(newPropertyValue)) continue;

					yield return new PropertyDifference(key, oldPropertyValue.Value, newPropertyValue.Value);
				}
			}
		}

		public IEnumerable<PropertyValue> GetPropertyValues<T>(T source)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));

			return GetPropertyValuesIterator();

			IEnumerable<PropertyValue> GetPropertyValuesIterator()
			{
				// Properties come from T rather than the runtime type, so properties declared only
				// on a derived type are not read.
				var properties = typeof(T).GetProperties();

				foreach (var propertyInfo in properties)
				{
					if (propertyInfo.GetCustomAttribute<IgnorePropertyComparison>() != null) continue;
					var isCollection = IsCollection(propertyInfo.PropertyType);
					yield return new PropertyValue(propertyInfo.Name, propertyInfo.GetValue(source), isCollection);
				}
			}
		}

		/// <summary>
		/// Decides whether a property's values are compared as collections. Arrays and
		/// List&lt;T&gt; match through ICollection. String matches none of these checks, so strings
		/// compare with Equals.
		/// </summary>
		public bool IsCollection(Type propertyType)
		{
			if(typeof(ICollection).IsAssignableFrom(propertyType)) return true;
			// An interface type's own GetInterfaces does not include itself, so ICollection<> and
			// IReadOnlyCollection<> themselves are matched here.
			if(propertyType.IsGenericType && (
				propertyType.GetGenericTypeDefinition() == typeof(ICollection<>) ||
				propertyType.GetGenericTypeDefinition() == typeof(IReadOnlyCollection<>)
			)) return true;
			if(propertyType.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(ICollection<>))) return true;
			if(propertyType.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IReadOnlyCollection<>))) return true;

			return false;
		}
	}
}
