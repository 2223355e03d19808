namespace GalviZa.Manager.BusinessLogic.Mappers;

/// <summary>
/// The service-model mapper (ServiceMappers). Nothing in the first commit calls a member of it.
/// </summary>
public interface IServiceMappers
{
}
