/*
 * Exposes a legacy PCBA number as a string.
 */
namespace PCBA.Data.Interfaces
{
    public interface IHaveLegacyPcbaNumber
    {
        string LegacyPcbaNumber { get; }
    }
}
