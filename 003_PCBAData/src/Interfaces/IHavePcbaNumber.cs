/*
 * An electrical project that exposes a PCBA number, file extension and file name.
 */
namespace PCBA.Data.Interfaces
{
    public interface IHavePcbaNumber : IAmAnElectricalProject
    {
        string PcbaNumber { get; }
        string PcbaFileExtension { get; }
        string PcbaFileName { get; }
    }
}
