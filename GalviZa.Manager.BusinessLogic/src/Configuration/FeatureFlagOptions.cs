/*
 * Keeps the old FeatureFlagOptions name as an alias of DuendeFeatureSettings with no added
 * members; uses warn as obsolete.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Configuration
{
    [Obsolete("Use DuendeFeatureSettings instead")]
    public class FeatureFlagOptions : DuendeFeatureSettings
    {
    }
}
