using Cydetra.Enforcer.Services.Logging;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.PIP
{
    /// <summary>
    /// A source of attribute values (policy information point)
    /// </summary>
    public interface IAttributeValueProvider
    {
        /// <summary>
        /// The values this source holds for the attribute; an empty result when it holds none
        /// </summary>
        ValueTask<AttributeValueResult<T>> GetValue<T>(PolicyAttribute attribute, IAttributeResolver attributeResolver, IEnforcerLogger evaluationLogger, CancellationToken ct);
    }

    /// <summary>
    /// A source that can list every attribute it holds
    /// </summary>
    public interface IBulkAttributeValueProvider
    {
        ValueTask<IEnumerable<AttributeValuesItem>> GetAllAttributes(IAttributeResolver attributeResolver, IEnforcerLogger evaluationLogger, CancellationToken ct);
    }

    /// <summary>
    /// Finds the values of an attribute across all the sources of one evaluation
    /// </summary>
    public interface IAttributeResolver
    {
        ValueTask<AttributeValueResult<T>> Resolve<T>(PolicyAttribute attribute, CancellationToken ct);
    }

    /// <summary>
    /// A source whose values the application sets itself during a request
    /// </summary>
    public interface IDynamicAttributeValueProvider
    {
        void SetValues(PolicyAttribute attribute, IEnumerable<object> values, Cydetra.Enforcer.PolicyModels.PolicyAttributeSensitivity sensitivity);
    }
}
