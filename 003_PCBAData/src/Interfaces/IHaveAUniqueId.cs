/*
 * Exposes a numeric unique id as a long.
 */
namespace PCBA.Data.Interfaces
{
    public interface IHaveAUniqueId
    {
        long UniqueId { get; }
    }
}
