/*
 * States, for one document extension, which PCBA, PCB and schematic files and BOMs are required.
 */
namespace PCBA.Data.Interfaces
{
    public interface IRequiredAttachment
    {
        string DocExt { get; }
        bool RequirePcba { get; }
        bool RequirePcb { get; }
        bool RequireSchema { get; }
        bool RequirePcbaBom { get; }
        bool RequirePcbBom { get; }
        bool RequireSchemaBom { get; }
    }
}
