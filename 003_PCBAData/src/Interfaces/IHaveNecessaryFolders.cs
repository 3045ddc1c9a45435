/*
 * An electrical project that also lists the folders it needs.
 */
using System.Collections.Generic;

namespace PCBA.Data.Interfaces
{
    public interface IHaveNecessaryFolders : IAmAnElectricalProject
    {
        List<string> NecessaryFolders { get; }
    }
}
