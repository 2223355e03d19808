/*
 * A generic before-and-after pair whose ToString renders both values, for example "From: a, To:
 * b".
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Services.Saml
{
    public class ChangeEvent<T>
    {
        public T From { get; }
        public T To { get; }

        public ChangeEvent(T from, T to)
        {
            From = from;
            To = to;
        }

        public override string ToString()
        {
            return $"{nameof(From)}: {From}, {nameof(To)}: {To}";
        }
    }
}
