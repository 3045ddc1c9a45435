/*
 * Read-only view of the application and environment details that AboutInfo gathers, plus methods
 * that refresh single cached values.
 */
using System.Collections.Generic;

namespace PCBA.Data.Interfaces
{
    public interface IAboutInfo
    {
        string ThisAppVersion { get; }

        string MechWorksPdmVersion { get; }

        string MechWorksApplicationName { get; }

        string CadVersion { get; }

        string GlobalParametersPath { get; }

        long NumberOfElectricalProjects { get; }

        string ParentProjectName { get; }

        string RootParentFolder { get; }

        string LocalCacheFolder { get; }

        List<IScript> MainScripts { get; }

        List<IScript> CustomScripts { get; }

        /// <summary>
        /// The getters return cached values; only these calls make them read their sources again.
        /// </summary>
        void UpdateProjectCount();

        void UpdateParentProject();

        void UpdateRootFolder();

        void UpdateLocalCacheFolder();
    }
}
