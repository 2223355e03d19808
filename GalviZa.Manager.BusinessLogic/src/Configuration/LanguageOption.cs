namespace GalviZa.Manager.BusinessLogic.Configuration;

/// <summary>
/// A language the console offers: its culture name and the text shown for it.
/// </summary>
public record LanguageOption(string Code, string DisplayName);
