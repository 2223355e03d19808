using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Cydetra.Enforcer.PEP
{
    /// <summary>
    /// Returned by AddPolicyEnforcementPoint so that the parts of the Enforcer can be added to it.
    /// Items keeps state between those calls.
    /// </summary>
    public class EnforcerBuilder
    {
        public EnforcerBuilder(IServiceCollection services)
        {
            Services = services ?? throw new ArgumentNullException(nameof(services));
        }

        public IServiceCollection Services { get; }

        public IDictionary<string, object> Items { get; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// Thrown at start-up for a configuration of the Enforcer that cannot work
    /// </summary>
    public class EnforcerConfigurationException : Exception
    {
        public EnforcerConfigurationException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Names the advice whose arguments a class holds
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class EnforcerAdviceAttribute : Attribute
    {
        public EnforcerAdviceAttribute(string adviceName)
        {
            AdviceName = adviceName ?? throw new ArgumentNullException(nameof(adviceName));
        }

        public string AdviceName { get; }
    }
}
