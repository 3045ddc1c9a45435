/*
 * Holds the bodies behind the licensed entry points of Application. Each method writes a start
 * trace naming this class and the current method with its arguments, calls into the logic layer or
 * opens a modal window, writes an end trace, and returns the result. Windows are shown with
 * ShowDialog, so a method does not return, and its end trace is not written, until the user closes
 * the window. Some operations report problems through message boxes, while others hand the message
 * back through an out parameter. Logger, localizer, options and database are reached through
 * shared instances read on each access.
 */
using GARVAREN;
using PCBA.Data.Database;
using PCBA.Data.Localization;
using PCBA.Data.Logging;
using PCBA.Data.Options;
using PCBA.Logic.Admin;
using PCBA.Logic.Attachments;
using PCBA.Logic.Utility;
using PCBA.View.About;
using PCBA.View.Admin;
using PCBA.View.AssociateLegacy;
using PCBA.View.CleanUpTool;
using PCBA.View.NewProject;
using PCBA.View.UserOptions;
using SharedCode;
using System;
using System.Windows;

namespace PCBA
{
    internal static class ApplicationStatic
    {
        #region "Properties"

        /// <summary>
        /// This and the following properties read the shared instance on every access instead of
        /// storing it in this class.
        /// </summary>
        private static GARVAREN.Common.Logging.ILogger Log
        {
            get
            {
                return AppLogger.Instance.Logger;
            }
        }

        private static AppLocalization Localizer
        {
            get
            {
                return AppLocalization.Instance;
            }
        }

        private static PCBA.Data.Options.GlobalOptions opts
        {
            get
            {
                return PCBA.Data.Options.GlobalOptions.Instance;
            }
        }

        private static IDatabaseConnection DBConnection
        {
            get
            {
                return PCBA.Data.Database.DBConnection.Instance.Database;
            }
        }

        #endregion

        #region ApplicationInterface Wrappers

        //
        // This section contains the wrappers to access the methods
        //  called by Torvono
        //


        //
        // Utility.Files.UnzipFile
        //
        internal static bool UnzipFile(long docUId, bool overwriteExistingFiles, out string errorMessage)
        {
            // The method name comes from reflection at run time. TraceEnd repeats the arguments
            // after the result, so the start and end lines of one call can be matched.
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId,
                overwriteExistingFiles
                );

            // errorMessage is filled only by Files.UnzipFile and passed straight back; no message
            // box is shown here, so reporting is left to the caller.
            bool res = Files.UnzipFile(docUId, overwriteExistingFiles, out errorMessage);

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                res,
                docUId,
                                    overwriteExistingFiles
            );

            return res;
        }
        

        //
        // Utility.Files.CreateZipFile
        //
        internal static bool CreateZipFile(long docUId, bool deleteOriginalFile, bool deleteEverythingElseInFolder, out string errorMessage)
        {          
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId,
                deleteOriginalFile,
                deleteEverythingElseInFolder
                );

            // Both delete flags pass through unchanged, and Files.CreateZipFile decides what they
            // remove.
            bool res = Files.CreateZipFile(docUId, deleteOriginalFile, deleteEverythingElseInFolder, out errorMessage);

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                res,
                docUId,
                deleteOriginalFile,
                deleteEverythingElseInFolder
            );

            return res;
        }

        //
        // NewProject.NewProjectWindow
        //
        internal static void NewProject()
        {        
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);

            NewProjectWindow np = new NewProjectWindow();
            // ShowDialog blocks until the window closes, so the end trace marks when the user
            // finished, not when the window opened.
            np.ShowDialog();

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        //
        // Utility.General.OpenProject
        //
        internal static void OpenProject(long docUId)
        {
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);

            General.OpenProject(docUId);

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);
        }

        //
        // LifeCycle.OnBeforeCheckOut
        //
        internal static bool OnBeforeCheckOut(long docUId)
        {            
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);

            bool res;
            string errorMessage;


            // A failed check is shown to the user here under the localized ERROR caption. False is
            // still returned so the caller can stop the check-out, and on success any message is
            // ignored.
            res = LifeCycle.OnBeforeCheckOut(docUId, out errorMessage);
            if (!res)
                System.Windows.MessageBox.Show(errorMessage, Localizer.GetValue("ERROR"), MessageBoxButton.OK, MessageBoxImage.Hand);

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);

            return res;
        }

        //
        // LifeCycle.OnBeforeCheckIn
        //
        internal static bool OnBeforeCheckIn(long docUId)
        {            
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);

            bool res;
            string errorMessage;

            res = LifeCycle.OnBeforeCheckIn(docUId, out errorMessage);
            // Unlike check-out, the message box depends on the text rather than the result. A
            // non-empty message is shown even when check-in is allowed, and a refusal with an
            // empty message shows nothing.
            if (errorMessage != "")
                System.Windows.MessageBox.Show(errorMessage, Localizer.GetValue("ERROR"), MessageBoxButton.OK, MessageBoxImage.Hand);

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                res,
                docUId);

            return res;
        }

        //
        // Attachments.AttachmentManagement.AddAttachment
        //
        internal static void AddAttachments(long docUId)
        {
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);

            AttachmentManagement.AddAttachment(docUId);

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);
        }


        //
        // Attachments.AttachmentManagement.ArchiveAttachments
        //
        internal static void ArchiveAttachments(long docUId)
        {
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);

            AttachmentManagement.ArchiveAttachments(docUId);

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);
        }

        //
        // AssociateLegacy.AssociateDocuments
        //
        internal static void AssociateLegacyDocuments(long docUId)
        {
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);

            AssociateDocuments associateDocuments = new AssociateDocuments(docUId);
            // The window is built for the given document and shown modally; nothing about what was
            // associated is returned.
            associateDocuments.ShowDialog();

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);
        }

        //
        // ObsoleteLegacyDocuments
        //
        internal static void ObsoleteLegacyDocuments(long docUId)
        {
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);

            // The project is loaded from the document id only to read its three legacy numbers.
            var project = new PCBA.Data.PCBA.PCBAProject(docUId);
            // The helper is built with an empty dictionary and used just for ObsoleteDocuments,
            // which receives the PCBA, PCB and schematic legacy numbers in that order; no dialog
            // is shown and no result is returned.
            new PCBA.Logic.LegacyDocuments.AssociateDocuments_BackgroundMethod(docUId, new System.Collections.Generic.Dictionary<string, string>())
                .ObsoleteDocuments(new[] { project.LegacyPcbaNumber, project.LegacyPcbNumber, project.LegacySchematicNumber });

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);
        }

        //
        // LifeCycle.AllowedToApprove
        //
        internal static bool AllowedToApprove(long docUId, out string errorMessage)
        {
            // Set first so the out value is defined on every path.
            errorMessage = "";

            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId);

            bool Res;
            string message;

            Res = LifeCycle.AllowedToApprove(docUId, out message);
            // The message from LifeCycle is passed on only when approval is refused; if approval
            // is allowed, any text it returned is dropped and the caller gets an empty string.
            if (!Res)
            {
                errorMessage = message;
            }

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                Res,
                docUId);

            return Res;
        }

        //
        // CleanUpTool.CleanUpToolWindow
        //
        internal static bool CleanUpLocalCache()
        {
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);

            CleanUpToolWindow CUT = new CleanUpToolWindow();
            // The window's result is not read: the method returns true whenever the dialog closes
            // without an exception.
            CUT.ShowDialog();

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);

            return true;
        }

        //
        // UserOptions.UserOptions
        //
        internal static void ShowUserOptions()
        {
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);


            PCBA.View.UserOptions.UserOptions UO = new PCBA.View.UserOptions.UserOptions();
            UO.ShowDialog();

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        //
        // Admin.WindowGlobalOptions
        //
        internal static void AdminGlobalOptions()
        {
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);


            WindowGlobalOptions WinOpts = new WindowGlobalOptions();
            // Reached from Application.ShowAdminTool, and modal like the other windows here.
            WinOpts.ShowDialog();

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        //
        // About.WindowAbout
        //
        internal static void ShowAboutInfo()
        {
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);

            WindowAbout WinAbout = new WindowAbout();
            WinAbout.ShowDialog();

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name);
        }

        
        //
        // SetParentProject
        //
        internal static bool SetParentProject(long docUId)
        {
            Log.TraceStart("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name, docUId.ToString());

            // The update is done by the GlobalOptions class in the logic layer, not by the options
            // instance read through opts.
            bool res = PCBA.Logic.Admin.GlobalOptions.SetParentProject(docUId);
            if (res)
            {
                // The id and description are read back only after a successful update, to fill the
                // confirmation text.
                String docId = PCBA.Data.Database.DBConnection.Instance.Database.GetDocumentValue(docUId, SharedCode.Localizer.IdField);
                String docDesc = PCBA.Data.Database.DBConnection.Instance.Database.GetDocumentValue(docUId, SharedCode.Localizer.Description);
                // Both placeholders are replaced in the localized template. With id P-100 and
                // description Main board, a template kept as written yields "PARENT PROJECT
                // UPDATED TO: P-100 (Main board)".
                System.Windows.MessageBox.Show(PCBA.Data.Localization.AppLocalization.Instance.GetValue("PARENT PROJECT UPDATED TO: <ID> (<DESC>)")
                    .Replace("<ID>", docId)
                    .Replace("<DESC>", docDesc),
                    PCBA.Data.Localization.AppLocalization.Instance.GetValue("PARENT PROJECT UPDATED"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
            else
            {
                // On failure, two localized sentences are joined with a single space, and the
                // details are left to the log.
                System.Windows.MessageBox.Show(Localizer.GetValue("UNABLE TO UPDATE PARENT PROJECT.") + " " + Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS."),
                    Localizer.GetValue("ERROR"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }

            Log.TraceEnd("ApplicationStatic", System.Reflection.MethodBase.GetCurrentMethod().Name,
                docUId,
                res);

            return res;
        }

        #endregion

    }
}
