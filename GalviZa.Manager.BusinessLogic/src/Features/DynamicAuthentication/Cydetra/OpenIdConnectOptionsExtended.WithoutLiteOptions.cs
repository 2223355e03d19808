/*
 * Adds to the OpenID Connect handler options a dictionary of raw JSON values, empty by default.
 */
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;

namespace GalviZa.Manager.BusinessLogic.Features.DynamicAuthentication.Cydetra;

public class OpenIdConnectOptionsExtended : OpenIdConnectOptions
{
    public IDictionary<string, JsonElement> Properties { get; set; } = new Dictionary<string, JsonElement>();
}
