using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
    /// <summary>
    /// Diff takes both states as the same T, so previous and next share one property set.
    /// </summary>
    public interface IObjectPropertyComparator
    {
        /// <summary>
        /// Compares the properties of an object to previous state.
        /// </summary>
        /// <param name="previous">The previous state of the object.</param>
        /// <param name="next">The next state of the object.</param>
        IEnumerable<PropertyDifference> Diff<T>(T previous, T next);

        /// <summary>
        /// Gets the property values of a given class.
        /// </summary>
        /// <param name="source">The source object.</param>
        IEnumerable<PropertyValue> GetPropertyValues<T>(T source);
    }
}
