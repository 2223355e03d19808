/*
 * Provides a shared static list of two admin UI scope names for the export logic.
 */
using System.Collections.Generic;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Export
{
    public static class ExportExcludedResourcesConstants
    {
        public static readonly List<string> AdminUIScopes = new List<string>()
        {
            "admin_ui_webhooks",
            "admin_ui_public",
        };
    }
}
