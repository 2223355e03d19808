/*
 * Pairs a property name with its value and a collection flag, and defines the equality that the
 * comparator's Diff relies on. Non-collections compare with Value.Equals. Collections compare by
 * count and then by membership. PropertyName takes no part in Equals.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
	public class PropertyValue
	{
		public PropertyValue(string propertyName, object value)
			: this(propertyName, value, false) { }
		public PropertyValue(string propertyName, object value, bool isCollection)
		{
			PropertyName = propertyName;
			Value = value;
			IsCollection = isCollection;
		}

		public string PropertyName { get; }
		public object Value { get; }
		public bool IsCollection { get; }

		public override bool Equals(object obj)
		{
			if (!(obj is PropertyValue rhs)) return false;
			// Two null values are equal. A null value on this side with a non-null value on the
			// other side is unequal.
			if (Value == null && rhs.Value == null) return true;
			if (Value == null) return false;
			// Only this instance's IsCollection flag chooses the comparison mode.
			return IsCollection ? 
				CompareCollection((rhs.Value as IEnumerable)?.Cast<object>()) : 
				Value.Equals(rhs.Value);
		}
		public override int GetHashCode() => unchecked(((1990037526 * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PropertyName)) * -1521134295 + EqualityComparer<object>.Default.GetHashCode(Value)) * -1521134295 + IsCollection.GetHashCode());

		private bool CompareCollection(IEnumerable<object> rhs)
		{
			var lhs = (Value as IEnumerable)?.Cast<object>();
			// A null collection counts as zero here, but the checks below still make null unequal
			// to an empty collection.
			if ((lhs?.Count() ?? 0) != (rhs?.Count() ?? 0)) return false;
			if (lhs == null && rhs == null) return true;
			if (lhs == null) return false;
			if (rhs == null) return false;

			// Only membership is checked, so order and duplicates are ignored. For example,
			// [a,a,b] equals [a,b,b], because both have count 3 and every left item is in the set
			// {a,b}.
			var rhsSet = new HashSet<object>(rhs);
			foreach(var item in lhs)
			{
				if (!rhsSet.Contains(item)) return false;
			}
			return true;
		}
	}
}
