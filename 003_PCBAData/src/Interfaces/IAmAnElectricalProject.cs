/*
 * Contract for an electrical project that exposes its project number and folder.
 */
namespace PCBA.Data.Interfaces
{
    public interface IAmAnElectricalProject
    {
        string ProjectNumber { get; }

        string ProjectFolder { get; }
    }
}
