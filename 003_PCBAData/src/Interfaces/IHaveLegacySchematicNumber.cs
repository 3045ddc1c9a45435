/*
 * Exposes a legacy schematic number as a string.
 */
namespace PCBA.Data.Interfaces
{
    public interface IHaveLegacySchematicNumber
    {
        string LegacySchematicNumber { get; }
    }
}
