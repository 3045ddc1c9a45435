/*
 * Contract for objects that expose a full file path and a folder name.
 */
namespace PCBA.Data.Interfaces
{
    public interface IAmAFile
    {
        string FullFileName { get; }

        string FolderName { get; }
    }
}
