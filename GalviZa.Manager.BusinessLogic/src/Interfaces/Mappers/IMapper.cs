namespace GalviZa.Manager.BusinessLogic.Interfaces.Mappers;

/// <summary>
/// Maps one model to another (the client wizard's input to a client, SAML models to their DTOs, ...).
/// </summary>
public interface IMapper<in TInput, out TOutput>
{
    TOutput Map(TInput input);
}
