/*
 * Records one property whose value differs between two objects, holding its name and previous and
 * new values, all set only through the constructor.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services
{
	public class PropertyDifference
	{
		public PropertyDifference(string propertyName, object previousValue, object newValue)
		{
			PropertyName = propertyName;
			Previous = previousValue;
			New = newValue;
		}

		public string PropertyName { get; private set; }
		public object Previous { get; private set; }
		public object New { get; private set; }
	}
}
