/*
 * Identifies a rule set by Id and version, with an optional display name.
 */
using System;

namespace GalviZa.Manager.UI.Models.Compliance;


public record RuleSetRefDto(
    string RuleSetId,
    string Version,
    string? DisplayName = null);
