/*
 * Holds two caller-set flags, CloneSecrets and CloneCerts, with no logic.
 */
namespace GalviZa.Manager.BusinessLogic.Entities;

public class CloneClientOptions
{
    public bool CloneSecrets
    {
        get;
        set;
    }

    public bool CloneCerts
    {
        get;
        set;
    }
}
