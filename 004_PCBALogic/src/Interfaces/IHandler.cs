/*
 * Contract for one link in a chain that passes a request along.
 */
namespace PCBA.Logic.Interfaces
{
    public interface IHandler<T> where T : class
    {
        IHandler<T> SetNext(IHandler<T> handler);
        void Handle(T request);
    }
}
