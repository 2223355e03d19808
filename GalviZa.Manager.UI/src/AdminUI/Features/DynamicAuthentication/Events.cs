using Microsoft.Extensions.Logging;

namespace AdminUI.Features.DynamicAuthentication;

/// <summary>
/// The log event ids that the dynamic authentication controller writes (success codes of EventCodes).
/// </summary>
internal static class Events
{
    internal static class WebEventIdTypes
    {
        public static readonly EventId CreatingDynamicAuthentication = new(GalviZa.Manager.BusinessLogic.Constants.EventCodes.InsertItem, nameof(CreatingDynamicAuthentication));
    }
}
