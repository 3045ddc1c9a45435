/*
 * Exposes a legacy PCB number as a string.
 */
namespace PCBA.Data.Interfaces
{
    public interface IHaveLegacyPcbNumber
    {
        string LegacyPcbNumber { get; }
    }
}
