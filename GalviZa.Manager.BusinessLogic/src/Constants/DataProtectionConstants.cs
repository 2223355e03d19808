namespace GalviZa.Manager.BusinessLogic.Constants;

public class DataProtectionConstants
{
    // This is hard coded.
    // Because .NET generates different Application discriminators depending on context.
    // When running from project we get; 'Cydetra.AdminUI'
    // When running from solution we get; '/'
    // Since we want IdUn to stay compatible with itself, we have to hard code this out here.
    public const string ApplicationName = "Cydetra.AdminUI";
}
