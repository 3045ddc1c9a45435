/*
 * Declares the operations COM clients can call on the application object, most taking the id of
 * the document they act on.
 */
using System;
using System.Runtime.InteropServices;

namespace PCBA
{
    /// <summary>
    /// A dual interface with a fixed GUID: clients may bind through IDispatch or the vtable, whose
    /// layout follows declaration order, so reordering or changing members alters what compiled
    /// clients see.
    /// </summary>
    [ComVisible(true)]
    [Guid("73F30279-4F9D-46B4-868A-47121B257CAD")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ApplicationInterface
    {
        bool UnzipFile(long docUid, bool overwriteExistingFiles, out string errorMessage);        

        bool CreateZipFile(long docUid, bool deleteOriginalFile, bool deleteEverythingElseInFolder, out string errorMessage);

        void NewProject();

        //Opens a project folder
        void OpenProject(long docUid);

        void AddAttachments(long docUid);

        void AssociateLegacyDocuments(long docUid);

        void ObsoleteLegacyDocuments(long docUid);

        bool AllowedToApprove(long docUid, out string errorMessage);

        void ArchiveAttachments(long docUid);

        bool CleanUpLocalCache();

        void ShowAdminTool();
        void SetParentProject(long docUid);
        void ShowUserOptions();
        void ShowAbout();
        bool OnBeforeCheckOut(long docUid);
        bool OnBeforeCheckIn(long docUid);
    }
}
