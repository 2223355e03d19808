// Stand-in for the Enforcer's policy decision engine (the compiler and evaluator of its policy
// language), which is not part of the first commit and would outgrow all its callers. It reads one
// small JSON policy file: rules, tried in order, each with an effect (Permit or Deny), the attribute
// values it matches, and the obligations and advice it returns. The first rule whose matches all
// hold decides; when none holds the outcome is NotApplicable.
using Cydetra.Enforcer.PAP;
using Cydetra.Enforcer.PEP;
using Cydetra.Enforcer.PIP;
using Cydetra.Enforcer.PolicyModels;
using Cydetra.Enforcer.Services.Logging;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Cydetra.Enforcer.PDP
{
    public class PolicyDecisionPoint : IPolicyDecisionPoint
    {
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly string policyFile;
        private readonly Lazy<PolicyDocument> policy;

        public PolicyDecisionPoint(string policyFile)
        {
            this.policyFile = policyFile ?? throw new ArgumentNullException(nameof(policyFile));
            // A failed compilation is not kept, so a mended file is read at the next request
            policy = new Lazy<PolicyDocument>(Compile, LazyThreadSafetyMode.PublicationOnly);
        }

        public Task PreLoadPolicies()
        {
            _ = policy.Value;
            return Task.CompletedTask;
        }

        public async Task<PolicyDecision> Evaluate(IAttributeResolver attributeResolver, IEnforcerLogger evaluationLogger, CancellationToken ct)
        {
            foreach (var rule in policy.Value.Rules)
            {
                if (await Matches(rule, attributeResolver, ct))
                {
                    evaluationLogger?.LogInformation($"Rule '{rule.Id}' applies: {rule.Effect}");
                    return new PolicyDecision(rule.Effect, rule.Obligations.Select(ToAction), rule.Advice.Select(ToAction));
                }
            }
            return new PolicyDecision(PolicyOutcome.NotApplicable, null, null);
        }

        private static async Task<bool> Matches(PolicyRule rule, IAttributeResolver resolver, CancellationToken ct)
        {
            foreach (var match in rule.Match)
            {
                var values = await Resolve(new PolicyAttribute(match.Name, match.Type, match.Category), resolver, ct);
                // Values are compared in their invariant text form
                if (!values.Any(v => match.Values.Contains(Convert.ToString(v, CultureInfo.InvariantCulture))))
                {
                    return false;
                }
            }
            return true;
        }

        private static async Task<IEnumerable<object>> Resolve(PolicyAttribute attribute, IAttributeResolver resolver, CancellationToken ct)
        {
            return attribute.Type switch
            {
                PolicyValueType.String => (await resolver.Resolve<string>(attribute, ct)).Values,
                PolicyValueType.Integer => (await resolver.Resolve<long>(attribute, ct)).Values.Cast<object>(),
                PolicyValueType.Double => (await resolver.Resolve<double>(attribute, ct)).Values.Cast<object>(),
                PolicyValueType.Boolean => (await resolver.Resolve<bool>(attribute, ct)).Values.Select(b => (object)(b ? "true" : "false")),
                PolicyValueType.DateTime => (await resolver.Resolve<DateTime>(attribute, ct)).Values.Select(d => (object)d.ToString("o", CultureInfo.InvariantCulture)),
                PolicyValueType.Time => (await resolver.Resolve<Time>(attribute, ct)).Values.Cast<object>(),
                PolicyValueType.Date => (await resolver.Resolve<Date>(attribute, ct)).Values.Cast<object>(),
                PolicyValueType.Duration => (await resolver.Resolve<TimeSpan>(attribute, ct)).Values.Select(d => (object)System.Xml.XmlConvert.ToString(d)),
                _ => (await resolver.Resolve<decimal>(attribute, ct)).Values.Cast<object>()
            };
        }

        private static PolicyEvaluationAction ToAction(PolicyActionDefinition action)
        {
            return new PolicyEvaluationAction(action.Name, action.Arguments.Select(a =>
                new AttributeValuesItem(new PolicyAttribute(a.Name, a.Type, a.Category), a.Values, PolicyAttributeSensitivity.NonSensitive)));
        }

        private PolicyDocument Compile()
        {
            PolicyDocument document;
            try
            {
                document = JsonSerializer.Deserialize<PolicyDocument>(File.ReadAllText(policyFile), jsonOptions);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                throw new PolicyCompilationException($"The policy file '{policyFile}' could not be read: {ex.Message}", ex);
            }
            if (document?.Rules == null || document.Rules.Count == 0)
            {
                throw new PolicyCompilationException($"The policy file '{policyFile}' has no rules");
            }
            var invalid = document.Rules.FirstOrDefault(r => r.Effect == PolicyOutcome.NotApplicable
                || r.Match.Any(m => m.Category == null || m.Name == null || m.Values == null));
            if (invalid != null)
            {
                throw new PolicyCompilationException($"Rule '{invalid.Id}' of '{policyFile}' needs an effect of Permit or Deny, and a category, name and values for each match");
            }
            return document;
        }

        private class PolicyDocument
        {
            public List<PolicyRule> Rules { get; set; }
        }

        private class PolicyRule
        {
            public string Id { get; set; }
            public PolicyOutcome Effect { get; set; } = PolicyOutcome.NotApplicable;
            public List<PolicyAttributeMatch> Match { get; set; } = new List<PolicyAttributeMatch>();
            public List<PolicyActionDefinition> Obligations { get; set; } = new List<PolicyActionDefinition>();
            public List<PolicyActionDefinition> Advice { get; set; } = new List<PolicyActionDefinition>();
        }

        private class PolicyAttributeMatch
        {
            public string Category { get; set; }
            public string Name { get; set; }
            public PolicyValueType Type { get; set; } = PolicyValueType.String;
            public List<string> Values { get; set; }
        }

        private class PolicyActionDefinition
        {
            public string Name { get; set; }
            public List<PolicyAttributeMatch> Arguments { get; set; } = new List<PolicyAttributeMatch>();
        }
    }

    public static class PolicyDecisionPointBuilderExtensions
    {
        /// <summary>
        /// Decides with the policy in the given JSON file
        /// </summary>
        public static EnforcerBuilder AddPolicyFile(this EnforcerBuilder builder, string policyFile)
        {
            builder.Services.AddSingleton<IPolicyDecisionPoint>(new PolicyDecisionPoint(policyFile));
            return builder;
        }
    }
}
