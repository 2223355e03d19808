/*
 * Checks a SAML message's IssueInstant against the current UTC time from an injected clock.
 * Problems are recorded as errors on the validation context instead of being returned as a result.
 * Tolerance and trust length are read from the context's options on each call, so one instance
 * serves any configuration. At most one error is added per call.
 */
using System;
using System.Threading.Tasks;

using Cydetra.Saml.Services;
using Cydetra.Saml.Validation.Errors;

namespace Cydetra.Saml.Validation.Validators;

internal class NewIssueInstantValidator : ISamlMessageValidator
{
	private readonly IDateTimeService dateTimeService;

	public NewIssueInstantValidator(IDateTimeService dateTimeService)
	{
		this.dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
	}

	public Task Validate(ISamlMessageValidationContext validationContext)
	{
		// A negative tolerance is treated as a configuration error and throws, instead of being
		// recorded as a message error.
		if (validationContext.SamlOptions.TimeComparisonTolerance < 0)
		{
			throw new ArgumentOutOfRangeException($"{nameof(validationContext.SamlOptions.TimeComparisonTolerance)}");
		}

		if (String.IsNullOrWhiteSpace(validationContext.SamlMessage.IssueInstant))
		{
			var error = new IssueInstantMissing(typeof(NewIssueInstantValidator), validationContext.EntityId);
			validationContext.AddError(error);
			return Task.CompletedTask;
		}

		// DateTimeOffset.TryParse treats text without an offset as local time, and ToUniversalTime
		// below normalises either form before subtraction.
		if (!DateTimeOffset.TryParse(validationContext.SamlMessage.IssueInstant, out var issueInstant))
		{
			var error = new IssueInstantInvalid(typeof(NewIssueInstantValidator), validationContext.EntityId, validationContext.SamlMessage.IssueInstant);
			validationContext.AddError(error);
			return Task.CompletedTask;
		}

		DateTimeOffset currentTimeUtc = dateTimeService.GetCurrentUtcDateTime();
		// A positive difference means the message was issued in the past. Example: a five-minute
		// trust length and a 30-second tolerance give a 330-second limit, so a message issued six
		// minutes ago (360 s) is IssueInstantPast.
		var	timeDifference = currentTimeUtc - issueInstant.ToUniversalTime();

		int timeComparisonTolerance = validationContext.SamlOptions.TimeComparisonTolerance;
		TimeSpan messageTrustLength = validationContext.SamlOptions.MessageTrustLength;
		if (timeDifference.TotalSeconds > 0)
		{
			if (timeDifference > messageTrustLength.Add(TimeSpan.FromSeconds(timeComparisonTolerance)))
			{
				var error = new IssueInstantPast(typeof(NewIssueInstantValidator), validationContext.EntityId, currentTimeUtc, timeComparisonTolerance, messageTrustLength, issueInstant);
				validationContext.AddError(error);
			}
		}
		else if (timeDifference.Duration() >= TimeSpan.FromSeconds(timeComparisonTolerance))
		{
			var error = new IssueInstantFuture(typeof(NewIssueInstantValidator), validationContext.EntityId, currentTimeUtc, timeComparisonTolerance, issueInstant);
			validationContext.AddError(error);
		}

		return Task.CompletedTask;
	}
}
