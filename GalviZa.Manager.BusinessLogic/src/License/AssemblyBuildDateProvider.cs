/*
 * Reads the build date from the BuildTimeStampAttribute on the executing assembly, following the
 * Try pattern.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;
using GalviZa.Manager.BusinessLogic.Certificate;

namespace GalviZa.Manager.BusinessLogic.License;

internal class AssemblyBuildDateProvider : IBuildDateProvider
{
    /// <summary>
    /// Without the attribute it returns false and leaves buildDate at DateTime.MaxValue; otherwise
    /// it returns true with the parsed stamp.
    /// </summary>
    public bool TryGetBuildDate(out DateTime buildDate)
    {
        buildDate = DateTime.MaxValue;
            
        var customAttribute = Assembly.GetExecutingAssembly().GetCustomAttribute<BuildTimeStampAttribute>();

        if (customAttribute == null) return false;

        buildDate = customAttribute.Stamp;

        return true;
    }
}
