/*
 * An electrical project that exposes a PCB number, extension and file name.
 */
namespace PCBA.Data.Interfaces
{
    public interface IHavePcbNumber : IAmAnElectricalProject
    {
        string PcbNumber { get; }
        string PcbExt { get; }
        string PcbFileName { get; }
    }
}
