/*
 * Supplies the current version as a System.Version for import handling.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Services.Import
{
    public interface IAdminUIVersionService
    {
        public Version GetCurrentVersion();
    }
}
