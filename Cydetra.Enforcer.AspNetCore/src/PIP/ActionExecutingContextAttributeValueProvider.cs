/*
 * Builds policy attribute values for one MVC action call. The constructor seeds resource type,
 * resource and action from its string arguments, reads values from action parameters marked with
 * policy attributes, then walks each bound argument's property graph by reflection to collect
 * marked properties. Values that share a category and name merge into one list, keeping the lower
 * sensitivity. Categories are computed only after all collection is done. Lookups and bulk reads
 * afterwards only read the filled dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Cydetra.Enforcer.PDP;
using Cydetra.Enforcer.PIP;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.Services.Logging;

namespace Cydetra.Enforcer.AspNetCore.PIP
{
 internal class ActionExecutingContextAttributeValueProvider : AttributeValueProvider, IBulkAttributeValueProvider
 {
  /// <summary>
  /// Keyed by policy attribute; each category and name pair appears at most once, which
  /// TryGetExistingValues relies on when merging.
  /// </summary>
  private readonly Dictionary<PolicyAttribute, AttributeValues> attributeValues = new Dictionary<PolicyAttribute, AttributeValues>();
  private readonly ActionExecutingContext context;
  /// <summary>
  /// Objects already walked, compared with Contains, so a cycle or an object reached twice is
  /// visited once.
  /// </summary>
  private readonly List<object> objectsAlreadySeen = new List<object>();
  private readonly List<string> supportedCategories;
  /// <summary>
  /// Depth of the current reflection walk; it goes up on entry and back down in a finally block.
  /// </summary>
  private int currentRecursionLevel;
  private const int MaxRecursionLevel = 10;

  public ActionExecutingContextAttributeValueProvider(
   ActionExecutingContext context,
   string resourceType,
   string resourceAction,
   string resource)
  {
   this.context = context ?? throw new ArgumentNullException(nameof(context));

   if (!string.IsNullOrWhiteSpace(resourceType))
   {
    attributeValues.Add(Oasis.Attributes.ResourceType,
     new AttributeValues(
      new List<object>
      {
       resourceType
      },
      PolicyAttributeSensitivity.NonSensitive));
   }
   if (!string.IsNullOrWhiteSpace(resource))
   {
    attributeValues.Add(Oasis.Attributes.Resource,
     new AttributeValues(
      new List<object>
      {
       resource
      },
      PolicyAttributeSensitivity.NonSensitive));
   }
   if (!string.IsNullOrWhiteSpace(resourceAction))
   {
    attributeValues.Add(Oasis.Attributes.Action,
     new AttributeValues(
      new List<object>
      {
       resourceAction
      },
      PolicyAttributeSensitivity.NonSensitive));
   }

   // Parameter and model values are added after the seeded strings, so an extra resource value
   // merges into the Resource entry seeded here.
   AddActionParameterAttributes();
   AddModelToSupportedAttributes(context.ActionArguments);
   // Must run last: categories found by the walk would be missing if this ran earlier.
   supportedCategories = attributeValues.Keys.Select(pa => pa.Category).Distinct().ToList();
  }

  private void AddModelToSupportedAttributes(IDictionary<string, object> actionArguments)
  {
   foreach (var argument in actionArguments.Values)
   {
    AddModelAttributes(argument);
   }
  }

  private void AddModelAttributes(object argument)
  {
   if (argument == null || objectsAlreadySeen.Contains(argument))
   {
    return;
   }

   try
   {
    // The top-level argument runs at level 1, and child objects are walked only while the level is
    // below 10. Object graphs are therefore read at most 10 levels deep.
    currentRecursionLevel++;
    objectsAlreadySeen.Add(argument);
    foreach (var property in argument.GetType().GetProperties())
    {
     // Indexers need index arguments, so GetValue without them cannot read them.
     if (IsIndexer(property)) continue;
     var propertyValue = property.GetValue(argument);
     if (propertyValue == null) continue;
     AddPolicyAttributeIfPropertyAttributed(property, propertyValue);

     // Value types are read for attributes but never walked into.
     if (!ExcludeRecursion(property.PropertyType))
     {
      AddModelAttributes(propertyValue);
     }
    }
   }
   finally
   {
    currentRecursionLevel--;
   }
  }

  private void AddPolicyAttributeIfPropertyAttributed(PropertyInfo property, object propertyValue)
  {
   var attribute = property.GetCustomAttribute<PolicyAttributeValueAttribute>();
   if (attribute != null)
   {
    AddItemAsPolicyAttribute(property.PropertyType, property.Name, propertyValue, attribute);
   }

   var resourceAttribute = property.GetCustomAttribute<AuthorizationResourceAttribute>();
   if (resourceAttribute != null)
   {
    // A marked property always feeds the Resource attribute as text, whatever its type.
    AddPolicyAttributeValue(propertyValue.ToString(), PolicyAttributeSensitivity.NonSensitive, Oasis.Attributes.Resource);
   }
  }

  private void AddItemAsPolicyAttribute(Type itemType, string itemName, object itemValue, PolicyAttributeValueAttribute attribute)
  {
   // Throws when the declared type has no policy value type, even if the runtime value would fit.
   if (!itemType.TryGetPolicyAttributeType(out var policyAttributeType))
   {
    throw new InvalidModelTypeException($"Item {itemName} of type {itemType} is not valid for a policy attribute");
   }
   var policyAttribute = new PolicyAttribute(attribute.Name, policyAttributeType, attribute.Category);
   AddPolicyAttributeValue(itemValue, attribute.Sensitivity, policyAttribute);
  }

  private void AddPolicyAttributeValue(object propertyValue, PolicyAttributeSensitivity sensitivity, PolicyAttribute policyAttribute)
  {
   if (TryGetExistingValues(policyAttribute, out var currentValues))
   {
    // When the same attribute is found more than once, the smaller enum value of the two
    // sensitivities is kept.
    if (sensitivity < currentValues.Sensitivity)
    {
     currentValues.Sensitivity = sensitivity;
    }
    AddValueToList(currentValues.Values, propertyValue);
   }
   else
   {
    var currentValuesList = new List<object>();
    AddValueToList(currentValuesList, propertyValue);
    attributeValues.Add(policyAttribute, new AttributeValues(currentValuesList, sensitivity));
   }
  }

  private void AddValueToList(List<object> currentValues, object propertyValue)
  {
   var underlyingType = propertyValue.GetType();
   object[] valuesToAdd;
   // Arrays and generic enumerables are flattened so that each element becomes a separate value.
   if (underlyingType.IsArray || underlyingType.IsEnumerableGenericType())
   {
    valuesToAdd = ConvertCollectionToObjectArray(propertyValue);
   }
   else
   {
    valuesToAdd = new[] { GetConvertedValue(propertyValue) };
   }
   currentValues.AddRange(valuesToAdd);
  }

  private object GetConvertedValue(object propertyValue)
  {
   // Narrow integral scalars are widened to long, so a short 7 is stored as long 7, matching the
   // widening done for collections.
   if (integralTypesToConvert.Contains(propertyValue.GetType()))
   {
    return Convert.ChangeType(propertyValue, typeof(long));
   }
   return propertyValue;
  }

  private object[] ConvertCollectionToObjectArray(object propertyValue)
  {
   var itemType = propertyValue.GetType().GetUnderlyingType();
   // The dictionary indexer throws KeyNotFoundException for an element type that is not in the
   // map.
   return collectionConverterMap[itemType].Invoke(propertyValue);
  }
  /// <summary>
  /// Maps element types to flatteners. The six narrow integral types widen to long; all other types
  /// keep their own type.
  /// </summary>
  private static readonly Dictionary<Type, Func<object, object[]>> collectionConverterMap =
   new Dictionary<Type, Func<object, object[]>>
   {
    {typeof(string), o =>((IEnumerable<string>)o).Cast<object>().ToArray()},
    {typeof(double), ConvertCollection<double, double>},
    {typeof(long), ConvertCollection<long, long>},
    {typeof(int), ConvertCollection<int, long>},
    {typeof(uint), ConvertCollection<uint, long>},
    {typeof(short), ConvertCollection<short, long>},
    {typeof(ushort), ConvertCollection<ushort, long>},
    {typeof(byte), ConvertCollection<byte, long>},
    {typeof(sbyte), ConvertCollection<sbyte, long>},
    {typeof(DateTime), ConvertCollection<DateTime, DateTime>},
    {typeof(Date), ConvertCollection<Date, Date>},
    {typeof(Time), ConvertCollection<Time, Time>},
    {typeof(decimal), ConvertCollection<decimal,decimal>}
   };
  private static readonly Type[] integralTypesToConvert = { typeof(int), typeof(uint), typeof(short), typeof(ushort), typeof(byte), typeof(sbyte)};
  private static object[] ConvertCollection<TSource, TTarget>(object source)
  {
   // Each element is boxed as an object after Convert.ChangeType, for example byte 3 becomes long
   // 3.
   return ((IEnumerable<TSource>)source).Select(s => Convert.ChangeType(s, typeof(TTarget))).ToArray();
  }

  private bool TryGetExistingValues(PolicyAttribute policyAttribute, out AttributeValues currentValues)
  {
   // Shared empty instance; callers use currentValues only when the method returns true.
   currentValues = AttributeValues.Null;
   // Matches on category and name only, so a second definition with another value type is found
   // here and rejected below.
   var attribute = attributeValues.Keys.SingleOrDefault(pa => pa.Category == policyAttribute.Category && pa.Name == policyAttribute.Name);
   if (attribute == null)
   {
    return false;
   }

   if (attribute.Type != policyAttribute.Type)
   {
    throw new InvalidModelTypeException($"Attribute {policyAttribute.Name} in category {policyAttribute.Category} is defined more than once on incompatible types");
   }

   currentValues = attributeValues[attribute];
   return true;
  }

  private class AttributeValues
  {
   public AttributeValues(List<object> values, PolicyAttributeSensitivity sensitivity)
   {
    Values = values;
    Sensitivity = sensitivity;
   }

   private static readonly AttributeValues nullValues = new AttributeValues(new List<object>(), PolicyAttributeSensitivity.Unknown);
   public static AttributeValues Null => nullValues;
   public List<object> Values { get; }
   public PolicyAttributeSensitivity Sensitivity { get; set; }
  }

  private bool ExcludeRecursion(Type type)
  {
   // Either condition stops the walk: value types have nothing to walk into, and the depth cap
   // bounds deep graphs.
   return type.IsValueType || currentRecursionLevel >= MaxRecursionLevel;
  }

  private static bool IsIndexer(PropertyInfo property)
  {
   return property.GetIndexParameters().Length != 0;
  }

  private void AddActionParameterAttributes()
  {
   if (context.ActionDescriptor is ControllerActionDescriptor getActionDescriptor)
   {
    // Only controller actions expose a MethodInfo. For any other descriptor, no parameter values
    // are added.
    var parameters = getActionDescriptor.MethodInfo.GetParameters();
    for (var i = 0; i < parameters.Length; i++)
    {
     if (parameters[i].IsDefined(typeof(AuthorizationResourceAttribute)))
     {
      // A parameter the binder left out of ActionArguments, or bound to null, adds no value.
      var parameterValue = context.ActionArguments.SingleOrDefault(kv =>kv.Key == parameters[i].Name).Value?.ToString();
      if (parameterValue != null)
      {
       AddPolicyAttributeValue(parameterValue, PolicyAttributeSensitivity.NonSensitive, Oasis.Attributes.Resource);
      }
     }
                        
     // Uses the declared parameter type for the type check, not the runtime type of the bound
     // value.
     var attribute = parameters[i].GetCustomAttribute<PolicyAttributeValueAttribute>();
     if (attribute != null)
     {
      // When no argument has this name, SingleOrDefault gives a default pair whose Value is null,
      // so nothing is added.
      var value = context.ActionArguments.SingleOrDefault(kv => kv.Key == parameters[i].Name).Value;
      if (value != null)
      {
       AddItemAsPolicyAttribute(parameters[i].ParameterType, parameters[i].Name, value, attribute);
      }
     }
    }
   }
  }

  protected override IEnumerable<string> SupportedCategories => supportedCategories;

  protected override ValueTask<AttributeValueResult<T>> GetSupportedValue<T>(
   PolicyAttribute attribute,
   IAttributeResolver attributeResolver,
   IEnforcerLogger evaluationLogger,
   CancellationToken ct)
  {
   ct.ThrowIfCancellationRequested();

   // Cast<T> unboxes without converting, so an int property stored as long must be requested as
   // long.
   if (attributeValues.TryGetValue(attribute, out var values))
    return new ValueTask<AttributeValueResult<T>>(new AttributeValueResult<T>(values.Values.Cast<T>().ToList().AsReadOnly(), true,values.Sensitivity));

   // An attribute this provider never collected gives a cacheable empty result rather than an
   // error.
   return new ValueTask<AttributeValueResult<T>>(AttributeValueResult<T>.CacheableEmpty);
  }  

  public ValueTask<IEnumerable<AttributeValuesItem>> GetAllAttributes(
   IAttributeResolver attributeResolver,
   IEnforcerLogger evaluationLogger,
   CancellationToken ct)
  {
   // Returns every collected attribute in one pass, with its values and merged sensitivity,
   // without type conversion.
   ct.ThrowIfCancellationRequested();

   var result = new List<AttributeValuesItem>(attributeValues.Count);
   foreach (var av in attributeValues)
   {
    result.Add(new AttributeValuesItem(av.Key, av.Value.Values, av.Value.Sensitivity ));
   }

   return new ValueTask<IEnumerable<AttributeValuesItem>>(result);
  }
 }
}
