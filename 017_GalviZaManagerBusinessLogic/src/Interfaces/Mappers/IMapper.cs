namespace GalviZa.Manager.BusinessLogic.Interfaces.Mappers
{
    /// <summary>
    /// Maps one shape to another.
    /// </summary>
    public interface IMapper<in TInput, out TOutput>
    {
        TOutput Map(TInput input);
    }
}
