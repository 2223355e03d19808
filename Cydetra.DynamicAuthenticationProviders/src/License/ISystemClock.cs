/*
 * Exposes the current UTC time behind an interface for license code.
 */
using System;

namespace Cydetra.DynamicAuthenticationProviders.License;

internal interface ISystemClock
{
	DateTimeOffset UtcNow { get; }
}
