#nullable disable

using System;

namespace GalviZa.Manager.UI.License
{
    // Helper to allow better testing (mocked clock)
    internal interface ISystemClock
    {
        /// <summary>
        /// Callers read time through this so tests can fix the current instant.
        /// </summary>
        DateTimeOffset UtcNow { get; }
    }
}
