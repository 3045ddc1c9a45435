/*
 * Declares no members; it only joins the five inherited interfaces.
 */
namespace PCBA.Data.Interfaces
{
    public interface IAmAPcbaProject : IHaveAUniqueId, IHavePcbaNumber, IHavePcbNumber, IHaveSchematicFiles, IHaveNecessaryFolders
    {
    }
}
