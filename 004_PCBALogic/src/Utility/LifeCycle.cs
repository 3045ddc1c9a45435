/*
 * Moves project documents through the PDM lifecycle and prepares their files around check-in and
 * check-out. CheckInDocument and CheckOutDocument read the document's state field, issue the
 * matching shell command in silent mode, and judge success by reading the state again rather than
 * by the command's result. OnBeforeCheckIn and OnBeforeCheckOut pack and unpack the document's
 * files, either in the shared folder or, in local checkout mode, in a per-document folder under
 * the cache's "CheckedOut" subfolder filled by General.CopyToLocalViewingFolder. AllowedToApprove
 * gates approval on required attachments through HasAttachments.
 */
using PCBA.Data.Database;
using PCBA.Data.Localization;
using PCBA.Data.Options;
using System;
using System.Diagnostics;
using GARVAREN.Common.Logging;
using PCBA.Data.Logging;
using SharedCode;
using System.IO;
using System.Reflection;

namespace PCBA.Logic.Utility
{
    /// <summary>
    /// Class that offers LifeCycle function that allow to promote or demote a document
    /// </summary>
    public static class LifeCycle
    {
        private static AppLocalization Localizer
        {
            get { return AppLocalization.Instance; }
        }

        private static ILogger Log
        {
            get { return AppLogger.Instance.Logger; }
        }

        private static IDatabaseConnection DBConnection
        {
            get { return PCBA.Data.Database.DBConnection.Instance.Database; }
        }

        private static GlobalOptions opts
        {
            get { return GlobalOptions.Instance; }
        }

        #region IsAllowed To Promote/Demote functions
        /// <summary>
        /// Function that checks if a document can be approved (based on some conditions)
        /// </summary>
        /// <param name="docUid">Internal document ID</param>
        /// <param name="eMsg">Error message</param>
        /// <returns>True or False</returns>
        public static bool AllowedToApprove(long docUid, out string eMsg)
        {
            Log.TraceStart("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, docUid);
            
            bool ok = true;

            eMsg = "";

            if(ok && !GlobalOptions.Instance.AllowedToApproveWithoutAttachments)
            {
                if(!HasAttachments(docUid, true, out eMsg))
                {
                    ok = false;
                }
            }

            Log.TraceEnd("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, ok, docUid);

            return ok;
        }
        #endregion


        #region Multiple functions

        #region HasAttachments function
        /// <summary>
        /// Function that checks if a document has attachments attached
        /// </summary>
        /// <param name="docUid">Internal document ID</param>
        /// <param name="checkForCurrentRev">If checking for current revision</param>
        /// <param name="eMsg">Error message</param>
        /// <returns>True or False</returns>
        private static bool HasAttachments(long docUid, bool checkForCurrentRev, out string eMsg)
        {
            Log.TraceStart("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, docUid, checkForCurrentRev);

            eMsg = "";

            bool ok = true;

            var projectAttachments = new PCBA.Logic.Validation.Attachments.PcbaProjectAttachments(
                new PCBA.Data.PCBA.PCBAProject(docUid), 
                    checkForCurrentRev);

            foreach(var reqAttach in PCBA.Data.Options.GlobalOptions.Instance.AttachmentFileTypes)
            {
                var validator = new PCBA.Logic.Validation.Attachments.PcbaProjectAttachmentsValidator(reqAttach);
                string eMsg2 = "";

                if(!validator.ValidationOk(projectAttachments, out eMsg2))
                {
                    Log.WriteDebug(string.Format("Attachment validation failed for {0} on document {1}: missing attachment: {2}",
                        reqAttach.DocExt, docUid, projectAttachments.ErrorMessage), "Logic.Utility.Database", MethodBase.GetCurrentMethod().Name);
                    
                    ok = false;
                }
            }

            if(!ok)
            {
                eMsg = projectAttachments.ErrorMessage;
            }

            Log.TraceEnd("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, ok, docUid, checkForCurrentRev);

            return ok;
        }
        #endregion

        #region CheckIn function
        /// <summary>
        /// Function that checks in a document
        /// </summary>
        /// <param name="docUid">Internal document id</param>
        /// <param name="eMsg">Error Message</param>
        /// <returns>True or False</returns>
        public static bool CheckInDocument(long docUid, out string eMsg)
        {
            Log.TraceStart("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, docUid);

            bool ok = true;
            eMsg = "";

            string state = DBConnection.GetDocumentValue(docUid, SharedCode.Localizer.StateField);
            if (state.ToUpper() != SharedCode.Localizer.CheckedInState.ToUpper())
            {
                // Silent mode is on only while the commands run and is set to "0" after them.
                MyMwPdmApi.SetOption("SILENT_MODE", "1");

                if (state.ToUpper() == SharedCode.Localizer.CheckedOutString.ToUpper())
                {
                    MyMwPdmApi.CallCommandShell("CheckIn", new string[] { docUid.ToString() });
                }
                else if (state.ToUpper() == SharedCode.Localizer.NewState.ToUpper() ||
                    state.ToUpper() == SharedCode.Localizer.ReleasedState.ToUpper())
                {
                    // Automatic check-out after a revision-state increment is turned off for this
                    // call, and the previous value is put back right after it.
                    string oldOption = MyMwPdmApi.GetOption("AUTOCHECKOUT_AFTER_INCREMENT_REVISION_STATE");

                    MyMwPdmApi.SetOption("AUTOCHECKOUT_AFTER_INCREMENT_REVISION_STATE", "0");

                    MyMwPdmApi.CallCommandShell("IncrementRevisionState",
                        new string[] { docUid.ToString() });

                    MyMwPdmApi.SetOption("AUTOCHECKOUT_AFTER_INCREMENT_REVISION_STATE", oldOption);
                }

                MyMwPdmApi.SetOption("SILENT_MODE", "0");

                // Success is decided by re-reading the state. Anything other than the checked-in
                // state gives a generic message that points to the log.
                state = DBConnection.GetDocumentValue(docUid, SharedCode.Localizer.StateField);
                if (state.ToUpper() != SharedCode.Localizer.CheckedInState.ToUpper())
                {
                    ok = false;
                    eMsg = Localizer.GetValue("UNABLE TO CHECK DOCUMENT IN.") + " " +
                        Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS.");
                }
            }

            Log.TraceEnd("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, ok, docUid);

            return ok;
        }
        #endregion

        #region Checkout function
        /// <summary>
        /// Function that checks out a document
        /// </summary>
        /// <param name="docUid">Internal document id</param>
        /// <param name="eMsg">Error message</param>
        /// <returns>True or False</returns>
        public static bool CheckOutDocument(long docUid, out string eMsg)
        {
            Log.TraceStart("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, docUid);

            bool ok = true;
            eMsg = "";

            // State names are compared case-insensitively through ToUpper on both sides.
            string state = DBConnection.GetDocumentValue(docUid, SharedCode.Localizer.StateField);
            if (state.ToUpper() != SharedCode.Localizer.CheckedOutString.ToUpper())
            {
                if (state.ToUpper() == SharedCode.Localizer.CheckedInState.ToUpper())
                {
                    MyMwPdmApi.SetOption("SILENT_MODE", "1");
                    // The command gets the document id and "NOOPEN". Success is judged by reading
                    // the state afterwards.
                    MyMwPdmApi.CallCommandShell("CheckOut", new string[] { docUid.ToString(), "NOOPEN" });
                    MyMwPdmApi.SetOption("SILENT_MODE", "0");

                    state = DBConnection.GetDocumentValue(docUid, SharedCode.Localizer.StateField);
                    if (state.ToUpper() != SharedCode.Localizer.CheckedOutString.ToUpper())
                    {
                        ok = false;
                        eMsg = Localizer.GetValue("CHECKOUT COMMAND FAILED.");
                    }
                }
                else if (state.ToUpper() == SharedCode.Localizer.NewState.ToUpper() ||
                    state.ToUpper() == SharedCode.Localizer.ReleasedState.ToUpper())
                {
                    ok = CheckInDocument(docUid, out eMsg);

                    if (ok)
                    {
                        ok = CheckOutDocument(docUid, out eMsg);
                    }
                }
                else
                {
                    ok = false;
                    eMsg = Localizer.GetValue("UNSUPPORTED STATE:") + " " + state;
                }
            }

            Log.TraceEnd("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, ok, docUid);

            return ok;
        }
        #endregion
        #endregion


        #region InCheckIn/Checkout functions
        /// <summary>
        /// Function called before any checkin (manually or via command)
        /// </summary>
        /// <param name="docUid">Internal document ID</param>
        /// <param name="eMsg">Error message</param>
        /// <returns>True or False</returns>
        public static bool OnBeforeCheckIn(long docUid, out string eMsg)
        {
            Log.TraceStart("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, docUid);

            bool ok = true;
            eMsg = "";

            if(opts.LocalCheckoutMode)
            {
                string dbid = DBConnection.GetDocumentValue(docUid, SharedCode.Localizer.IdField);
                string nfolder = Path.Combine(opts.GetFullLocalCacheFolder(), "CheckedOut", dbid);

                if(Directory.Exists(nfolder))
                {
                    // Zipping comes first and must succeed, since the file copied next is looked
                    // for inside the same folder.
                    ok = Utility.Files.CreateZipFile(nfolder, true, out eMsg);

                    if(ok)
                    {
                        string srcFile = Path.Combine(nfolder, DBConnection.GetDocumentValue(docUid, SharedCode.Localizer.FileNameField));
                        if(File.Exists(srcFile))
                        {
                            ok = Utility.Files.CopyFile(srcFile, DBConnection.GetDocumentValue(docUid, SharedCode.Localizer.FileDirectoryField),
                                true, true, out eMsg);

                            if(ok)
                            {
                                try
                                {
                                    // A failure to remove the cache folder sets eMsg but keeps ok
                                    // true, so a caller can get success together with a message.
                                    Directory.Delete(nfolder, true);
                                }
                                catch (Exception e)
                                {
                                    Log.WriteError("Failed to delete local checkout folder: " + nfolder + ". Error: " + e.Message, 
                                        "Logic.Utility.Database", MethodBase.GetCurrentMethod().Name);

                                    eMsg = Localizer.GetValue("FAILED TO DELETE LOCAL CHECKOUT FOLDER:") + " " + nfolder + ". " + e.Message;
                                }
                            }
                        }
                        else
                        { ok = false; eMsg = Localizer.GetValue("CHECKED OUT FILE DOES NOT EXIST:") + " " + srcFile; }
                    }
                }
                else
                { ok = false; eMsg = Localizer.GetValue("CHECKED OUT FOLDER DOES NOT EXIST:") + " " + nfolder; }
            }
            else
                ok = Utility.Files.CreateZipFile(docUid, true, true, out eMsg);

            Log.TraceEnd("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, ok, docUid);

            return ok;
        }

        /// <summary>
        /// Function called before any checkout (manually or via command)
        /// </summary>
        /// <param name="docUid">Internal document ID</param>
        /// <param name="eMsg">Error message</param>
        /// <returns>True or False</returns>
        public static bool OnBeforeCheckOut(long docUid, out string eMsg)
        {
            Log.TraceStart("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, docUid);

            bool ok = true;
            eMsg = "";

            string srcFolder = DBConnection.GetDocumentValue(docUid, SharedCode.Localizer.FileDirectoryField);

            if(opts.LocalCheckoutMode)
            {
                string dbid = DBConnection.GetDocumentValue(docUid, SharedCode.Localizer.IdField);
                string nfolder = Path.Combine(opts.GetFullLocalCacheFolder(), "CheckedOut", dbid);

                if(!Directory.Exists(nfolder))
                {
                    string dir;
                    // The copy goes to the "CheckedOut" subfolder, the same place OnBeforeCheckIn
                    // zips from and General.OpenProject opens.
                    if(General.CopyToLocalViewingFolder(docUid, srcFolder, "CheckedOut", out dir))
                    {
                        Process.Start(dir);
                    }
                    else
                    { ok = false; eMsg = Localizer.GetValue("FAILED TO COPY DOCUMENT TO LOCAL CACHE FOLDER:") + " " + srcFolder; }
                }
                else
                { ok = false; eMsg = Localizer.GetValue("CHECKED OUT FOLDER ALREADY EXISTS:") + " " + nfolder; }
            }
            else
            {
                // Here the document is unpacked in its shared folder, and that folder is opened
                // only if unpacking succeeded.
                ok = Utility.Files.UnzipFile(docUid, false, out eMsg);
                if(ok)
                {
                    Process.Start(srcFolder);
                }
            }

            Log.TraceEnd("Logic.Utility.Database", MethodBase.GetCurrentMethod().Name, ok, docUid);

            return ok;
        }
        #endregion
    }
}
