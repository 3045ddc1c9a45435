/*
 * Name, alias and version of a script, as implemented by Script.
 */
namespace PCBA.Data.Interfaces
{
    public interface IScript
    {
        string Name { get; }

        string Alias { get; }

        string Version { get; }
    }
}
