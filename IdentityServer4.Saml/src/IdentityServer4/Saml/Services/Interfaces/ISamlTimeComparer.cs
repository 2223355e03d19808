/*
 * Tests whether a time is past or future, allowing a tolerance that defaults to 10 in the unit the
 * implementation uses.
 */
using System;

namespace IdentityServer4.Saml.Services.Interfaces
{
    public interface ISamlTimeComparer
    {
        bool IsPast(DateTime value, int tolerance = 10);

        bool IsFuture(DateTime value, int tolerance = 10);
    }
}
