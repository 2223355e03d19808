/*
 * Creates operational and configuration store option objects; both types need a public
 * parameterless constructor.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Shared;
public interface IStoreOptionsFactory<TOperationalStoreOptions, TConfigurationStoreOptions> 
    where TOperationalStoreOptions : new()
    where TConfigurationStoreOptions : new()
{
    TOperationalStoreOptions CreateOperationalStoreOptions();
    TConfigurationStoreOptions CreateConfigurationStoreOptions();
}
