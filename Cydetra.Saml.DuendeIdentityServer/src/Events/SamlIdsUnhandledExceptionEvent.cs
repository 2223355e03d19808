/*
 * Wraps a SAML unhandled-exception event as an IdentityServer one, giving its exception to the
 * base constructor and keeping its name.
 */
using System;
using Duende.IdentityServer.Events;
using Cydetra.Saml.Events;

namespace Cydetra.Saml.DuendeIdentityServer.Events
{
    internal class SamlIdsUnhandledExceptionEvent : UnhandledExceptionEvent
    {
        public SamlIdsUnhandledExceptionEvent(SamlUnhandledExceptionEvent ev) : base(ev.Exception)
        {
            Name = ev.Name;
        }
    }
}
