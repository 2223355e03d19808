/*
 * Supplies the current UTC time behind an interface for services code.
 */
using System;

namespace Cydetra.DynamicAuthenticationProviders.Services;

public interface IDateTimeProvider
{
    DateTimeOffset UtcNow { get; }
}
