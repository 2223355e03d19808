/*
 * Try-pattern lookup of a build date, reporting success as a bool.
 */
using System;

namespace GalviZa.Manager.UI.Duende.License;

internal interface IBuildDateProvider
{
    bool TryGetBuildDate(out DateTime buildDate);
}
