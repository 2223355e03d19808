namespace GalviZa.Manager.BusinessLogic.Configuration;

public enum DynamicAuthFlag
{
    // #WARNING# ensure value do not change
    Disabled = 0,
    Duende = 1,
    Cydetra = 2
}
