/*
 * Empty marker attribute for properties or parameters that carries no data.
 */
using System;

namespace Cydetra.Enforcer.AspNetCore.PIP
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class AuthorizationResourceAttribute : Attribute
    {

    }
}
